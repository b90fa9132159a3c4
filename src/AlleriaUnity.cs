using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Unity辅助类: loads resources and prefabs, runs an action later on a MonoBehaviour, and shows or
/// hides an object with all of its children.
/// </summary>
public static class AlleriaUnity {
    public static T Load<T>(string path) where T : UnityEngine.Object {
        return Resources.Load<T>(path);
    }

    /// <summary>
    /// With inOrder the frames of a sheet are sorted by the number after the last '_' of their name.
    /// </summary>
    public static T[] LoadAll<T>(string path, bool inOrder = false) where T : UnityEngine.Object {
        var all = Resources.LoadAll<T>(path);
        if (inOrder) {
            all = all.OrderBy(a => _frameIndex(a.name)).ToArray();
        }
        return all;
    }

    static int _frameIndex(string name) {
        int index;
        int pos = name.LastIndexOf('_');
        return pos >= 0 && int.TryParse(name.Substring(pos + 1), out index) ? index : 0;
    }

    /// <summary>
    /// The first path's asset if it exists, else the fallback's.
    /// </summary>
    public static T LoadAny<T>(string first, string fallback) where T : UnityEngine.Object {
        var asset = Resources.Load<T>(first);
        return asset != null ? asset : Resources.Load<T>(fallback);
    }

    /// <summary>
    /// The text asset's text (the flag is passed as false by every caller and changes nothing).
    /// </summary>
    public static string LoadText(string path, bool flag) {
        return Resources.Load<TextAsset>(path).text;
    }

    /// <summary>
    /// Made at the scene root and then moved under the parent, so its scripts wake even under an
    /// inactive panel (ResourceSelectController fills its sliders before it shows the panel).
    /// </summary>
    public static T Instantiate<T>(string prefab, Transform parent) where T : UnityEngine.Object {
        var instance = UnityEngine.Object.Instantiate(Resources.Load<T>(prefab), null);
        (instance as GameObject).transform.SetParent(parent, false);
        return instance;
    }

    /// <summary>
    /// With local the position is in the parent's UI coordinates (localPosition), else in the world.
    /// </summary>
    public static T Instantiate<T>(string prefab, Transform parent, Vector3 position, bool local) where T : UnityEngine.Object {
        var instance = Instantiate<T>(prefab, parent);
        var transform = (instance as GameObject).transform;
        if (local) {
            transform.localPosition = position;
        } else {
            transform.position = position;
        }
        return instance;
    }

    /// <summary>
    /// Runs action after delay seconds (on a later frame, even for 0), as a coroutine of owner: not
    /// once owner is destroyed.
    /// </summary>
    public static void Invoke(MonoBehaviour owner, Action action, float delay) {
        owner.StartCoroutine(_invoke(action, delay));
    }

    static IEnumerator _invoke(Action action, float delay) {
        float end = Time.time + delay;
        do {
            yield return null;
        } while (Time.time + 0.0001f < end);
        action();
    }

    /// <summary>
    /// Sets the object and its direct children active or inactive (the callers' panels turn their
    /// direct children back on one by one; deeper objects keep their own state).
    /// </summary>
    public static void SetActiveWithChildren(this GameObject go, bool active) {
        go.SetActive(active);
        foreach (Transform child in go.transform) {
            child.gameObject.SetActive(active);
        }
    }
}
