using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Assets.Scripts;
using Box2DX.Common;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // what the test classes share: a fresh device, the host's boot (example/game), device commands with the console captured
    internal static class TestHost
    {
        private static readonly string Root = FindRoot();

        internal static readonly string ResourcesFolder = Path.Combine(Root, "002_Scripts/src/Assets/Resources");

        private static string FindRoot()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Game.csproj")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }

        // the device as a new process finds it: the repository's resources, English, online, no scenes, the given or a
        // new temporary PlayerPrefs file (its path returned, for the caller to delete) and GameCenterManager not yet
        // initialised
        internal static string Fresh(string prefs = null)
        {
            prefs = prefs ?? Path.GetTempFileName();
            Device.ResourcesPath = ResourcesFolder;
            Device.Language = SystemLanguage.English;
            Device.Offline = false;
            Device.PlayerPrefsPath = prefs;
            Device.Reset();
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            Type manager = typeof(GameCenterManager);
            manager.GetField("m_Initialised", statics).SetValue(null, false);
            manager.GetField("m_Authenticated", statics).SetValue(null, false);
            ((IDictionary)manager.GetField("m_Achievements", statics).GetValue(null)).Clear();
            return prefs;
        }

        // the host's two scenes, the loader scene loaded, then the commands
        internal static string Boot(params string[] commands)
        {
            Program.RegisterScenes();
            Device.LoadScene(0);
            return Do(commands);
        }

        // runs device commands; returns what they and the game printed (the device's answers and the game's log, in order)
        internal static string Do(params string[] commands)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                foreach (string command in commands)
                    Device.Execute(command, output);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Empty(Device.Exceptions);
            return output.ToString();
        }

        // the screen point of a physics point
        internal static string Px(Vec2 physics)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(physics.ToWorld());
            return System.Math.Round(s.x) + " " + System.Math.Round(s.y);
        }
    }
}
