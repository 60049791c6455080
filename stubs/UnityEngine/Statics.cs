// Stand-in for the Unity engine's static services: Application, Debug, Time, Screen, Input (fed by StandIn.Device),
// Random, SystemInfo, Handheld, RenderSettings, PlayerPrefs (persisted to StandIn.Device.PlayerPrefsPath) and their enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        public static void LoadLevel(int index) { Engine.s_PendingLevel = index; }

        public static void LoadLevel(string name)
        {
            foreach (var scene in Engine.s_Scenes)
                if (scene.Value.Item1 == name)
                {
                    LoadLevel(scene.Key);
                    return;
                }
            Console.WriteLine("[error] Level '" + name + "' is not registered");
        }

        public static void OpenURL(string url) { Console.WriteLine("[url] " + url); }

        public static void Quit()
        {
            Console.WriteLine("[quit]");
            StandIn.Device.HasQuit = true;
        }

        public static int loadedLevel { get { return Engine.s_LoadedLevel; } }

        public static string loadedLevelName
        {
            get
            {
                Tuple<string, Action> scene;
                return Engine.s_Scenes.TryGetValue(Engine.s_LoadedLevel, out scene) ? scene.Item1 : "";
            }
        }

        public static bool isLoadingLevel { get { return Engine.s_PendingLevel >= 0; } }
        public static bool isEditor { get { return false; } }
        public static string dataPath { get { return Path.GetDirectoryName(Path.GetFullPath(StandIn.Device.ResourcesPath).TrimEnd('/', '\\')); } }
        public static SystemLanguage systemLanguage { get { return StandIn.Device.Language; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
    }

    public static class Time
    {
        internal static float s_Time;
        internal static int s_Frame;
        internal const float Frame = 1f / 60f;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return Frame * timeScale; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static int frameCount { get { return s_Frame; } }
        public static float timeScale { get; set; } = 1f;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get { return 960; } }
        public static int height { get { return 640; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Menu = 319,
    }

    // two fingers; finger 0 is also mouse button 0. StandIn.Device sets the state before each frame.
    public static class Input
    {
        internal static readonly bool[] s_Down = new bool[2];
        internal static readonly bool[] s_WasDown = new bool[2];
        internal static readonly Vector2[] s_Pos = new Vector2[2];
        internal static readonly Vector2[] s_PrevPos = new Vector2[2];
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

        internal static void EndFrame()
        {
            for (int i = 0; i < 2; i++)
            {
                s_WasDown[i] = s_Down[i];
                s_PrevPos[i] = s_Pos[i];
            }
            s_Keys.Clear();
        }

        internal static void Clear()
        {
            for (int i = 0; i < 2; i++)
            {
                s_Down[i] = s_WasDown[i] = false;
                s_Pos[i] = s_PrevPos[i] = Vector2.zero;
            }
            s_Keys.Clear();
            acceleration = new Vector3(0f, -1f, 0f);
            multiTouchEnabled = true;
        }

        public static Vector3 acceleration { get; internal set; } = new Vector3(0f, -1f, 0f);
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get { return s_Pos[0]; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_Down[0]; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down[0] && !s_WasDown[0]; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_Down[0] && s_WasDown[0]; }
        public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }

        public static Touch[] touches
        {
            get
            {
                var list = new List<Touch>();
                for (int i = 0; i < (multiTouchEnabled ? 2 : 1); i++)
                    if (s_Down[i] || s_WasDown[i])
                    {
                        TouchPhase phase = !s_WasDown[i] ? TouchPhase.Began : !s_Down[i] ? TouchPhase.Ended
                            : (s_Pos[i].x != s_PrevPos[i].x || s_Pos[i].y != s_PrevPos[i].y) ? TouchPhase.Moved : TouchPhase.Stationary;
                        list.Add(new Touch { position = s_Pos[i], phase = phase });
                    }
                return list.ToArray();
            }
        }

        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public static class Random
    {
        internal static System.Random s_Random = new System.Random(1);

        public static float value { get { return (float)s_Random.NextDouble(); } }
        public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3,
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown,
    }

    public enum FullScreenMovieControlMode
    {
        Full = 0,
        Minimal = 1,
        CancelOnInput = 2,
        Hidden = 3,
    }

    public enum FullScreenMovieScalingMode
    {
        None = 0,
        AspectFit = 1,
        AspectFill = 2,
        Fill = 3,
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Console.WriteLine("[movie] " + path);
            return true;
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    // File format: one key a line, "<s|i|f>\t<key>\t<value>", with \\ \t \n \r escaped; written on every change.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;

        internal static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                    Load();
                return s_Values;
            }
        }

        internal static void Load()
        {
            s_Values = new Dictionary<string, object>();
            string path = StandIn.Device.PlayerPrefsPath;
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                    continue;
                string key = Unescape(parts[1]), value = Unescape(parts[2]);
                if (parts[0] == "i")
                    s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                else if (parts[0] == "f")
                    s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                else
                    s_Values[key] = value;
            }
        }

        public static void Save()
        {
            var text = new StringBuilder();
            foreach (var pair in Values)
            {
                string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                text.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(Format(pair.Value))).Append('\n');
            }
            string path = StandIn.Device.PlayerPrefsPath;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, text.ToString());
        }

        internal static string Format(object value)
        {
            return value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                    b.Append(s[i]);
            }
            return b.ToString();
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }
    }
}
