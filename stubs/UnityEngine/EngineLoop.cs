// Host-facing hooks of the Unity stand-in. NOT Unity API: Unity runs its own player loop, reads the
// real keyboard and mouse and loads prefab files; here the host program (and the tests) do that
// through these members.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Seconds of game time per frame.
        public static float FrameStep = 0.05f;

        // One frame: pending scene loads/unloads, Start for new components, FixedUpdate, Update,
        // due Invokes, coroutine steps, LateUpdate, end-of-frame destroys. Time advances by
        // FrameStep; keys and buttons pressed before it are down during it only.
        public static void RunFrame() { Engine.RunFrame(); }

        // Set by Application.Quit().
        public static bool QuitRequested { get { return Engine.quit; } }

        // Destroys everything, unloads all scenes, clears time, invokes, coroutines, input, the
        // quit flag and Resources.PrefabScripts: used by tests between runs.
        public static void Reset() { Engine.Reset(); }
    }

    public static partial class Input
    {
        // Down during the next RunFrame only.
        public static void PressKey(KeyCode key) { _pressedKeys.Add(key); }
        public static void PressMouseButton(int button) { _pressedButtons.Add(button); }
    }

    public static partial class Resources
    {
        // Prefab path -> the scripts every instance of it holds (added before its Awake). No prefab
        // files exist, so the host fills this.
        public static readonly Dictionary<string, Type[]> PrefabScripts = new Dictionary<string, Type[]>();
    }
}
