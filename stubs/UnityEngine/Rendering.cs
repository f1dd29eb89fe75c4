// Stand-in for the Unity engine's rendering side (Color, Camera, Screen, renderers, meshes,
// materials, textures, sprites, Gizmos, RectTransformUtility). Nothing is drawn: objects keep their
// values. The camera is orthographic: screen points map to world points through its position,
// rotation about Z and orthographicSize. Sprites, textures and audio clips are blank (see Assets.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color green { get { return new Color(0, 1, 0); } }
        public static Color blue { get { return new Color(0, 0, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
        public static Color magenta { get { return new Color(1, 0, 1); } }
        public static Color cyan { get { return new Color(0, 1, 1); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        /// <summary>
        /// Channels are compared exactly here, unlike Unity, which compares colours as Vector4
        /// values and so treats very close colours as equal.
        /// </summary>
        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object o) { return o is Color c && this == c; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    /// <summary>A landscape 1920x1080 screen (the UI's reference resolution) unless the host sets another.</summary>
    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, unlike Unity, which reports the size of the actual window or
        /// display.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return GameObject.All.Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var offset = new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
            return transform.position + transform.rotation * offset;
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 d = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(d.x / UnitsPerPixel + Screen.width / 2f, d.y / UnitsPerPixel + Screen.height / 2f, d.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w) { return ScreenToViewportPoint(WorldToScreenPoint(w)); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { Color c; return _colors.TryGetValue(name, out c) ? c : Color.white; }
    }

    public class Renderer : Component
    {
        [NonSerialized] Material _instance;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>Like Unity's: the first read makes the renderer's own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name, unlike Unity, which adds "
                // (Instance)" to the name of the renderer's copy.
                if (_instance == null || _instance != sharedMaterial)
                    sharedMaterial = _instance = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                return _instance;
            }
            set { sharedMaterial = _instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        public Vector3[] vertices { get { return _vertices.ToArray(); } set { _vertices = value.ToArray(); RecalculateBounds(); } }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public void Clear() { _vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; bounds = new Bounds(); }
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        [NonSerialized] Mesh _instance;
        public Mesh sharedMesh { get; set; }
        /// <summary>Like Unity's: the first read makes the filter's own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (_instance == null || _instance != sharedMesh)
                {
                    _instance = new Mesh();
                    if (sharedMesh != null) { _instance.vertices = sharedMesh.vertices; _instance.triangles = sharedMesh.triangles; _instance.uv = sharedMesh.uv; _instance.bounds = sharedMesh.bounds; }
                    sharedMesh = _instance;
                }
                return _instance;
            }
            set { sharedMesh = _instance = value; }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Nothing is drawn here, unlike Unity, which draws the line among the Scene view's gizmos.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            localPoint = rect.InverseTransformPoint(world);
            // This always returns true, unlike Unity, which returns false when the screen point
            // cannot be projected onto the rectangle's plane.
            return true;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            // Only the child's own rectangle is measured here, unlike Unity, whose bounds also
            // take in every RectTransform below the child.
            var r = child as RectTransform;
            Vector3 center = root.InverseTransformPoint(child.position + (r == null ? Vector3.zero : (Vector3)r.rect.center));
            Vector3 size = r == null ? Vector3.zero : Vector3.Scale(r.rect.size, Vector3.Scale(child.lossyScale, Inverse(root.lossyScale)));
            return new Bounds(center, size);
        }
        static Vector3 Inverse(Vector3 s) { return new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z); }
    }
}
