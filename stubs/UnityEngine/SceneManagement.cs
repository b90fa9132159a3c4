// Stand-in for the Unity engine's scene management, not Unity itself. No scene files exist: a load
// takes effect at the start of the next frame (EngineLoop.RunFrame). A Single load destroys the
// objects of every loaded scene; the new scene is made (and active for Single), sceneLoaded is
// raised while root objects made go into the new scene (the host builds the scene's objects there),
// then the Awakes of the new objects run. An unload destroys that scene's objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data == null ? null : data.name; } }
        public bool isLoaded { get { return data != null && data.loaded; } }

        public GameObject[] GetRootGameObjects()
        {
            return isLoaded ? data.roots.ToArray() : new GameObject[0];
        }
    }

    public static class SceneManager
    {
        sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public SceneData unload;
        }

        static readonly List<Pending> _pending = new List<Pending>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount { get { return Engine.scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(Engine.scenes[index]); }
        public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }
        public static Scene GetSceneByName(string name) { return new Scene(Engine.scenes.FirstOrDefault(s => s.name == name)); }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            _pending.Add(new Pending { name = sceneName, mode = mode, operation = operation });
            return operation;
        }

        // A second unload of a scene already being unloaded is ignored.
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.isLoaded && !_pending.Any(p => p.unload == scene.data))
                _pending.Add(new Pending { unload = scene.data });
            return new AsyncOperation();
        }

        // The loads and unloads asked for before this frame, in order; a load whose
        // allowSceneActivation is false waits, and so do those after it.
        internal static void ProcessPending()
        {
            foreach (var pending in _pending.ToArray())
            {
                if (pending.operation != null && !pending.operation.allowSceneActivation) break;
                _pending.Remove(pending);
                if (pending.unload != null) Unload(pending.unload);
                else Load(pending);
            }
        }

        internal static void ClearPending() { _pending.Clear(); }

        static void Unload(SceneData scene)
        {
            if (!scene.loaded) return;
            Engine.DestroyScene(scene);
            Engine.scenes.Remove(scene);
            if (Engine.activeScene == scene) Engine.activeScene = Engine.scenes.FirstOrDefault();
        }

        static void Load(Pending pending)
        {
            if (pending.mode == LoadSceneMode.Single)
            {
                foreach (var old in Engine.scenes.ToArray()) Engine.DestroyScene(old);
                Engine.scenes.Clear();
                Engine.activeScene = null;
            }
            var data = new SceneData(pending.name);
            Engine.scenes.Add(data);
            if (Engine.activeScene == null) Engine.activeScene = data;
            var scene = new Scene(data);
            Engine.loadingScene = data;
            try
            {
                Engine.suspend++;
                var handlers = sceneLoaded;
                if (handlers != null)
                    foreach (UnityAction<Scene, LoadSceneMode> handler in handlers.GetInvocationList())
                        Engine.Guard(() => handler(scene, pending.mode));
                Engine.suspend--;
                Engine.WakeAll();
            }
            finally
            {
                Engine.suspend = 0;
                Engine.loadingScene = null;
            }
        }
    }
}
