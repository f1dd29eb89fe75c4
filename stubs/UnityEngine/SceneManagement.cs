// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement, AsyncOperation). There
// are no scenes: a load runs no scene content. A Single load destroys the root GameObjects not kept
// by DontDestroyOnLoad, makes the new scene active and raises sceneLoaded. LoadSceneAsync reaches
// progress 0.9 on the next frame and completes on the frame after allowSceneActivation is true.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        static Scene _active = new Scene("", 0);
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return _active; }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { Load(new Scene(sceneBuildIndex.ToString(), sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(new Scene(sceneName, -1), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineLoop.Later(0f, () => Step(op, new Scene(sceneName, -1), mode));
            return op;
        }

        static void Step(AsyncOperation op, Scene scene, LoadSceneMode mode)
        {
            if (op.progress < 0.9f) op.progress = 0.9f;
            else if (op.allowSceneActivation) { Load(scene, mode); op.progress = 1f; op.isDone = true; return; }
            EngineLoop.Later(0f, () => Step(op, scene, mode));
        }

        static void Load(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.All.Where(g => g.transform.parent == null && !g.keptOnLoad).ToList())
                    Object.Destroy(go);
                _active = scene;
            }
            if (sceneLoaded == null) return;
            // As in Unity, an exception in a handler is logged and the other handlers still run.
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try { handler(scene, mode); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
