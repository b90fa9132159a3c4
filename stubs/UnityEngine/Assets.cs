// Stand-in for the Unity engine, not Unity itself: Resources and the assets and built-in components
// that the game's code uses. Text assets are read from Resources/<path>.txt beside the program; a
// sprite sheet is read from Resources/<path>.png (a blank placeholder: only its size is read) and
// cut into square frames. Any other sprite, sound or prefab asked for that is not there is a blank
// placeholder made on the spot. Audio, Animator and Camera only hold the values set on them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<KeyValuePair<Type, string>, Object> _cache = new Dictionary<KeyValuePair<Type, string>, Object>();
        static readonly Dictionary<string, Sprite[]> _sheets = new Dictionary<string, Sprite[]>();

        public static T Load<T>(string path) where T : Object
        {
            var key = new KeyValuePair<Type, string>(typeof(T), path);
            Object asset;
            if (_cache.TryGetValue(key, out asset)) return (T)asset;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(T) == typeof(TextAsset))
            {
                string file = FilePath(path, ".txt");
                if (File.Exists(file)) asset = new TextAsset { name = name, text = File.ReadAllText(file) };
            }
            else if (typeof(T) == typeof(Sprite))
            {
                int width, height;
                ReadPngSize(FilePath(path, ".png"), out width, out height);
                asset = new Sprite { name = name, width = width, height = height };
            }
            else if (typeof(T) == typeof(AudioClip))
            {
                asset = new AudioClip { name = name };
            }
            else if (typeof(T) == typeof(GameObject))
            {
                asset = new GameObject(name, null, true, true) { prefabPath = path };
            }
            if (asset != null) _cache[key] = asset;
            return (T)asset;
        }

        // Sprites: the sheet Resources/<path>.png cut into width/height square frames, named
        // <name>_0, <name>_1, ... in order; none if there is no sheet.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Sprite)) return new T[0];
            Sprite[] frames;
            if (!_sheets.TryGetValue(path, out frames))
            {
                string file = FilePath(path, ".png");
                if (!File.Exists(file)) return new T[0];
                int width, height;
                ReadPngSize(file, out width, out height);
                string name = path.Substring(path.LastIndexOf('/') + 1);
                frames = new Sprite[height > 0 ? width / height : 0];
                for (int i = 0; i < frames.Length; i++)
                    frames[i] = new Sprite { name = name + "_" + i, width = height, height = height };
                _sheets[path] = frames;
            }
            return (T[])(object)frames.Clone();
        }

        internal static void ClearCache()
        {
            _cache.Clear();
            _sheets.Clear();
        }

        static string FilePath(string path, string extension)
        {
            return Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
        }

        // Width and height from the PNG's IHDR header; 0 if there is no such file.
        static void ReadPngSize(string file, out int width, out int height)
        {
            width = height = 0;
            if (!File.Exists(file)) return;
            var header = new byte[24];
            using (var stream = File.OpenRead(file))
                if (stream.Read(header, 0, 24) < 24) return;
            if (header[12] != 'I' || header[13] != 'H' || header[14] != 'D' || header[15] != 'R') return;
            width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
            height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public sealed class Sprite : Object
    {
        internal float width, height;
    }

    // A placeholder sound lasts 0 s.
    public sealed class AudioClip : Object
    {
        public float length { get { return 0f; } }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void PlayDelayed(float delay) { isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { isPlaying = false; }
    }

    public sealed class Animator : Behaviour
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly List<string> triggers = new List<string>();

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetTrigger(string name) { triggers.Add(name); }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
    }

    public sealed class Canvas : Behaviour { }
}
