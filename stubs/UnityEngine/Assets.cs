// Stand-in for the Unity engine (UnityEngine): assets read from folders. Resources.Load reads the
// folder Resources.Root (by default "Resources" beside the program), after the objects the host put
// in Resources.BuiltIn (the build's prefabs, which are not shipped as files); an AssetBundle is a folder of
// files; WWW reads file:// URLs (a relative one, file://dir/..., against the program's folder) and
// local paths. An asset is found by its name without extension: a TextAsset is the file's text, a
// ScriptableObject is filled from the file's JSON, an AudioMixer's file lists its group names one a
// line. A sprite, texture or audio clip is a blank placeholder (art and sound are not shipped).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    internal static class AssetFiles
    {
        internal static Object Load(string folder, string assetName, Type type)
        {
            string dir = Path.Combine(folder, Path.GetDirectoryName(assetName) ?? "");
            string stem = Path.GetFileName(assetName);
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)
                                                            || string.Equals(Path.GetFileName(f), stem, StringComparison.OrdinalIgnoreCase))
                : null;
            Object asset = Placeholder(type);
            if (asset != null) { asset.name = stem; return asset; }
            if (file == null) return null;
            if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllText(file));
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            }
            else if (type == typeof(Audio.AudioMixer)) asset = new Audio.AudioMixer(File.ReadAllLines(file));
            else return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        /// <summary>Art and sound are not shipped: a sprite, texture or audio clip is a blank one, found or not.</summary>
        static Object Placeholder(Type type)
        {
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1024, 1024);
            if (type == typeof(Sprite)) return new Sprite { texture = new Texture2D(1024, 1024) };
            if (type == typeof(AudioClip)) return new AudioClip();
            return null;
        }
    }

    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>Assets of the player's build that have no file here (prefabs): objects the host keeps under their path.</summary>
        public static readonly System.Collections.Generic.Dictionary<string, Object> BuiltIn = new System.Collections.Generic.Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object { Object o; return BuiltIn.TryGetValue(path, out o) ? o as T : AssetFiles.Load(Root, path, typeof(T)) as T; }
        public static Object Load(string path) { return Load<Object>(path); }
    }

    public class AssetBundle : Object
    {
        readonly string _folder;
        public AssetBundle(string folder) { _folder = folder; name = Path.GetFileName(folder); }
        public Object LoadAsset(string assetName) { return LoadAsset<Object>(assetName); }
        public T LoadAsset<T>(string assetName) where T : Object
        {
            if (assetName == "AssetBundleManifest" && typeof(T).IsAssignableFrom(typeof(AssetBundleManifest)))
            {
                string file = Path.Combine(_folder, assetName);
                return File.Exists(file) ? new AssetBundleManifest(File.ReadAllLines(file)) as T : null;
            }
            return AssetFiles.Load(_folder, assetName, typeof(T)) as T;
        }
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }

    /// <summary>A manifest is a file named AssetBundleManifest listing one bundle name a line.</summary>
    public class AssetBundleManifest : Object
    {
        readonly string[] _bundles;
        internal AssetBundleManifest(string[] lines) { _bundles = lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToArray(); }
        public string[] GetAllAssetBundles() { return _bundles.ToArray(); }
    }

    /// <summary>Reads file:// URLs (file://dir/... relative to the program's folder) and local paths at once; a folder gives an AssetBundle.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string _path;
        public WWW(string url)
        {
            this.url = url;
            _path = url.StartsWith("file:///") ? new Uri(url).LocalPath : url.StartsWith("file://") ? Path.Combine(AppContext.BaseDirectory, url.Substring(7)) : url;
            if (!File.Exists(_path) && !Directory.Exists(_path)) error = "404 Not Found: " + url;
        }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public override bool keepWaiting { get { return false; } }
        public AssetBundle assetBundle { get { return error == null && Directory.Exists(_path) ? new AssetBundle(_path) : null; } }
        public void Dispose() { }
    }
}
