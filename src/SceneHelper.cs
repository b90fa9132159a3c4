/*
 * Tracks scene loading by name. PreloadScene starts an async load that is held back, and ToScene
 * activates it or loads the scene directly. Both share the pending loaders and the list of scenes
 * already entered.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public static class SceneHelper {
    static Dictionary<string, UnityEngine.AsyncOperation> _sceneLoaders;
    static List<string> _loadedScene;

    static SceneHelper() {
        _sceneLoaders = new Dictionary<string, UnityEngine.AsyncOperation>();
        _loadedScene = new List<string>();
    }

    public static void PreloadScene(string name, bool singleOrAdditive = true) {
        if (!_sceneLoaders.ContainsKey(name) && !_loadedScene.Contains(name))
        {
			var loader = SceneManager.LoadSceneAsync(name, singleOrAdditive ? LoadSceneMode.Single : LoadSceneMode.Additive);
            // Activation is held until ToScene; a name that is already pending or already entered
            // is not preloaded again.
            loader.allowSceneActivation = false;
            _sceneLoaders.Add(name, loader);
        }
    }

    public static void ToScene(string name, bool singleOrAdditive = true) {
        if (_sceneLoaders.ContainsKey(name))
        {
            var loader = _sceneLoaders[name];
            _sceneLoaders.Remove(name);
            loader.allowSceneActivation = true;
        }
        else
        {
            // Without a preload the scene loads synchronously; either way the name is recorded.
            SceneManager.LoadScene(name, singleOrAdditive ? LoadSceneMode.Single : LoadSceneMode.Additive);
        }

        if (!_loadedScene.Contains(name)) { 
            _loadedScene.Add(name);
        }
    }

    /// <summary>
    /// Leaves the name recorded, so a later PreloadScene of it is ignored.
    /// </summary>
    public static void Unload(string name) {
        var scene = SceneManager.GetSceneByName(name);
        if (scene.isLoaded)
        {
            SceneManager.UnloadSceneAsync(scene);
        }
    }

    public static bool IsInScene(string name) {
        return SceneManager.GetActiveScene().name == name;
    }

    public static void Reload() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
