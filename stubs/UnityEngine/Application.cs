// Stand-in for the Unity engine, not Unity itself: Application, Debug, SystemInfo, Screen, Input,
// JsonUtility, WWW and AsyncOperation with the members that the game's code uses. The stand-in
// plays the editor (isEditor) on a platform that is not WindowsEditor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static string _persistentDataPath;

        public static bool isEditor { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
        public static string version { get { return "1.0"; } }
        public static string productName { get { return "Game"; } }
        public static bool isMobilePlatform { get { return false; } }

        // A folder, made when it is read; the host and tests may point it elsewhere.
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                    _persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static void Quit() { Engine.quit = true; }

        public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try { handler(condition, stackTrace, type); }
                catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e.GetType().Name + ": " + e.Message); }
            }
        }
    }

    // Writes a line to stdout and raises Application.logMessageReceived.
    public static class Debug
    {
        public static void Log(object message) { Write(Text(message), "", LogType.Log, ""); }
        public static void LogWarning(object message) { Write(Text(message), "", LogType.Warning, "Warning: "); }
        public static void LogError(object message) { Write(Text(message), Environment.StackTrace, LogType.Error, "Error: "); }

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            string stackTrace = exception.StackTrace ?? "";
            string where = stackTrace.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => !l.StartsWith("at System.")) ?? "";
            Console.WriteLine("Exception: " + condition + (where.Length > 0 ? " (" + where + ")" : ""));
            Application.RaiseLog(condition, stackTrace, LogType.Exception);
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(string condition, string stackTrace, LogType type, string prefix)
        {
            Console.WriteLine(prefix + condition);
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
        public static string deviceModel { get { return "PC"; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceName { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    // Only holds the values set on it.
    public static class Screen
    {
        public static int width { get; private set; } = 800;
        public static int height { get; private set; } = 480;
        public static bool fullScreen { get; private set; }
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            Console.WriteLine("Screen.SetResolution: " + width + "x" + height + " fullScreen=" + fullscreen);
        }
    }

    // Keys and buttons pressed by the host (EngineLoop.cs) are down during one frame.
    public static partial class Input
    {
        static HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _pressedKeys = new HashSet<KeyCode>();
        static HashSet<int> _buttons = new HashSet<int>(), _pressedButtons = new HashSet<int>();

        public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return _buttons.Contains(button); }

        internal static void BeginFrame()
        {
            _keys = _pressedKeys;
            _pressedKeys = new HashSet<KeyCode>();
            _buttons = _pressedButtons;
            _pressedButtons = new HashSet<int>();
        }

        internal static void EndFrame()
        {
            _keys.Clear();
            _buttons.Clear();
        }

        internal static void ClearPressed()
        {
            _pressedKeys.Clear();
            _pressedButtons.Clear();
        }
    }

    // Public fields, like Unity's.
    public static class JsonUtility
    {
        // Like Unity's, it writes non-ASCII text as it is.
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), _options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, _options); }
    }

    // A real HTTP POST, sent in the background; a coroutine that yields it waits until it is done.
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient _http = new HttpClient();

        volatile bool _done;
        readonly HttpRequestMessage _message;
        readonly Task _request;
        string _error;
        string _text = "";

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = _message = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData ?? new byte[0]) };
            if (headers != null)
                foreach (var header in headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            _request = Task.Run(async () =>
            {
                try
                {
                    using (var response = await _http.SendAsync(request))
                    {
                        _text = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    _error = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message;
                }
                finally
                {
                    _done = true;
                }
            });
        }

        // Null on success, the failure text otherwise.
        public string error { get { return _done ? _error : null; } }
        public string text { get { return _done ? _text : ""; } }

        internal bool isDone { get { return _done; } }

        // The host runs frames faster than real time: a frame that waits on a request lets it
        // take up to a frame step of real time, as a frame of the player would.
        internal void WaitFrame() { _request.Wait(TimeSpan.FromSeconds(EngineLoop.FrameStep)); }

        // Releases the request and its body.
        public void Dispose() { _message.Dispose(); }
    }

    public class AsyncOperation
    {
        // A scene load waits at the start of a frame until this is true.
        public bool allowSceneActivation { get; set; } = true;
    }
}
