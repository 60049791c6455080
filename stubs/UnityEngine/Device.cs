// Stand-in for the Unity player and the phone it runs on: the host registers scenes, loads one, runs frames and
// interprets the command script (wait, tap, drag, swipe2, key, shake, pause, resume, screen, objects, prefs, quit)
// that feeds Input. Settings come from environment variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    public static class Device
    {
        private static string s_PrefsPath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "PlayerPrefs.prefs";

        public static string PlayerPrefsPath
        {
            get { return s_PrefsPath; }
            set
            {
                s_PrefsPath = value;
                PlayerPrefs.Load();
            }
        }

        public static string ResourcesPath { get; set; } = Environment.GetEnvironmentVariable("UNITY_RESOURCES") ?? "002_Scripts/src/Assets/Resources";

        public static SystemLanguage Language { get; set; } = ReadLanguage();

        private static SystemLanguage ReadLanguage()
        {
            SystemLanguage language;
            return Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_LANGUAGE"), out language) ? language : SystemLanguage.English;
        }

        // set by Application.Quit: the run ends
        public static bool HasQuit { get; internal set; }

        // exceptions thrown by game code during the run (each is also logged as "[exception] ...")
        public static readonly List<Exception> Exceptions = new List<Exception>();

        // raised by Reset, so other stand-ins can drop their own state
        public static event Action Resetting;

        public static void RegisterScene(int index, string name, Action build)
        {
            Engine.s_Scenes[index] = Tuple.Create(name, build);
        }

        public static void LoadScene(int index) { Engine.LoadLevel(index); }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !HasQuit; i++)
                Engine.Frame();
        }

        public static void Wait(float seconds) { RunFrames((int)Math.Round(seconds / Time.Frame)); }

        public static void Reset()
        {
            Engine.Clear();
            UnityEngine.Resources.Clear();
            Input.Clear();
            Time.s_Time = 0f;
            Time.s_Frame = 0;
            Time.timeScale = 1f;
            UnityEngine.Random.s_Random = new System.Random(1);
            HasQuit = false;
            Exceptions.Clear();
            PlayerPrefs.Load();
            if (Resetting != null)
                Resetting();
        }

        // interprets the command script until quit or the end of the input
        public static void Run(TextReader commands, TextWriter output)
        {
            string line;
            while (!HasQuit && (line = commands.ReadLine()) != null)
                Execute(line, output);
        }

        public static void Execute(string commandLine, TextWriter output)
        {
            string[] w = commandLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#"))
                return;
            output.WriteLine("> " + commandLine.Trim());
            try
            {
                Command(w, output);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("bad command: " + e.Message);
            }
        }

        private static void Command(string[] w, TextWriter output)
        {
            Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            switch (w[0])
            {
                case "wait":
                    Wait(num(1));
                    break;
                case "tap":
                    Gesture(new Vector2(num(1), num(2)), new Vector2(num(1), num(2)), 0f, false);
                    break;
                case "drag":
                case "swipe2":
                    Gesture(new Vector2(num(1), num(2)), new Vector2(num(3), num(4)), w.Length > 5 ? num(5) : 0.5f, w[0] == "swipe2");
                    break;
                case "key":
                    Input.s_Keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), w[1]));
                    RunFrames(1 + SettleFrames);
                    break;
                case "shake":
                    Input.acceleration = new Vector3(3f, -1f, 0f);
                    RunFrames(1);
                    Input.acceleration = new Vector3(0f, -1f, 0f);
                    RunFrames(SettleFrames);
                    break;
                case "pause":
                case "resume":
                    foreach (MonoBehaviour mb in Engine.s_Behaviours.ToArray())
                        if (mb && mb.gameObject.activeInHierarchy)
                            Engine.Call(mb, "OnApplicationPause", w[0] == "pause");
                    break;
                case "screen":
                    ListScreen(output);
                    break;
                case "objects":
                    ListObjects(string.Join(" ", w.Skip(1)), output);
                    break;
                case "prefs":
                    foreach (string key in PlayerPrefs.Values.Keys.OrderBy(k => k, StringComparer.Ordinal))
                        output.WriteLine(key + "=" + PlayerPrefs.Format(PlayerPrefs.Values[key]));
                    break;
                case "quit":
                    HasQuit = true;
                    break;
                default:
                    output.WriteLine("unknown command: " + w[0]);
                    break;
            }
        }

        // frames run after a tap, key or shake so that its effects show
        private const int SettleFrames = 5;

        // press at from, move linearly to to over the given seconds (one position a frame), release
        private static void Gesture(Vector2 from, Vector2 to, float seconds, bool twoFingers)
        {
            int fingers = twoFingers ? 2 : 1;
            var spread = new Vector2(0f, twoFingers ? 20f : 0f);
            int steps = (int)Math.Round(seconds / Time.Frame);
            for (int step = 0; step <= steps && !HasQuit; step++)
            {
                float t = steps == 0 ? 1f : (float)step / steps;
                var at = new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
                for (int f = 0; f < fingers; f++)
                {
                    Input.s_Down[f] = true;
                    Input.s_Pos[f] = f == 0 ? at - spread : at + spread;
                }
                RunFrames(1);
            }
            for (int f = 0; f < fingers; f++)
                Input.s_Down[f] = false;
            RunFrames(1 + SettleFrames);
        }

        private static string F(float v) { return v.ToString("0.#", CultureInfo.InvariantCulture); }

        // one line per enabled GUITexture or GUIText on an active object: name, screen rect, texture or text
        private static void ListScreen(TextWriter output)
        {
            foreach (GameObject go in Engine.s_Objects)
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components)
                {
                    var element = c as GUIElement;
                    if (element == null || !element.enabled || !element)
                        continue;
                    Rect r = element.screenRect;
                    string rect = F(r.x) + "," + F(r.y) + "," + F(r.width) + "," + F(r.height);
                    var texture = element as GUITexture;
                    string what = texture != null
                        ? "texture=" + (texture.texture != null ? texture.texture.name : "none")
                        : "text=\"" + ((GUIText)element).text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
                    output.WriteLine(go.name + " " + c.GetType().Name + " rect=" + rect + " " + what);
                }
            }
        }

        // the children of the named active object, with their world and screen positions
        private static void ListObjects(string name, TextWriter output)
        {
            GameObject parent = GameObject.Find(name);
            if (parent == null)
            {
                output.WriteLine("no active object " + name);
                return;
            }
            Camera camera = Camera.main;
            foreach (Transform child in parent.transform)
            {
                Vector3 p = child.position;
                string line = "  " + child.name + (child.gameObject.activeSelf ? "" : " (inactive)") + " world=" + F(p.x) + "," + F(p.y) + "," + F(p.z);
                if (camera != null)
                {
                    Vector3 s = camera.WorldToScreenPoint(p);
                    line += " screen=" + F(s.x) + "," + F(s.y);
                }
                output.WriteLine(line);
            }
        }
    }
}
