using System;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J1: the loader scene on an Android device whose expansion folder is a temporary one
    public class ObbTests : IDisposable
    {
        private readonly string m_Folder = Directory.CreateTempSubdirectory().FullName;
        private readonly string m_Prefs = Path.GetTempFileName();
        private readonly StringWriter m_Log = new StringWriter();
        private readonly TextWriter m_Out = Console.Out;

        public ObbTests()
        {
            Device.PlayerPrefsPath = m_Prefs;
            Device.ResourcesPath = Path.Combine(RepoRoot(), "002_Scripts/src/Assets/Resources");
            Device.Reset();
            GooglePlayDownloader.ExpansionFolder = m_Folder;
            Console.SetOut(m_Log);
            Device.RegisterScene(0, "Loader", () => new GameObject("Loader").AddComponent<AndroidObbLoader>());
            Device.RegisterScene(1, "Main", () =>
            {
                var camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
                new GameObject("LoadingScreen");
                new GameObject("MasterController").AddComponent<MasterController>();
            });
        }

        public void Dispose()
        {
            Console.SetOut(m_Out);
            GooglePlayDownloader.ExpansionFolder = Environment.GetEnvironmentVariable("UNITY_OBB_FOLDER");
            Device.Reset();
            Directory.Delete(m_Folder, true);
            File.Delete(m_Prefs);
        }

        [Fact]
        public void EmptyFolderFetchesTheMainFileThenOpensItAndTheTitlePageComesUp()
        {
            Device.LoadScene(0);
            Device.Wait(5f);
            Device.Execute("screen", Console.Out);

            string log = m_Log.ToString();
            Assert.True(File.Exists(Path.Combine(m_Folder, "main.obb")));
            Assert.Contains("fetch obb", log);
            Assert.Contains("downloading file://" + Path.Combine(m_Folder, "main.obb"), log);
            Assert.Contains("load asset bundle", log);
            Assert.Null(GameObject.Find("Loader"));
            Assert.Contains("Play GUITexture", log);
            Assert.Empty(Device.Exceptions);
        }

        [Fact]
        public void FilesAlreadyThereLoadWithoutAFetchAndPauseIsLogged()
        {
            File.WriteAllText(Path.Combine(m_Folder, "main.obb"), "assets");
            File.WriteAllText(Path.Combine(m_Folder, "patch.obb"), "patch");
            Device.LoadScene(0);
            Device.Execute("pause", Console.Out);
            Device.Execute("resume", Console.Out);
            Device.Wait(1f);

            string log = m_Log.ToString();
            Assert.DoesNotContain("fetch", log);
            Assert.Contains("pause Status TRUE", log);
            Assert.Contains("pause Status FALSE", log);
            Assert.Contains("load asset bundle", log);
            Assert.Equal(1, Application.loadedLevel);
        }

        private static string RepoRoot()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Game.csproj")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }
}
