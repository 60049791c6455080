/*
 * The game is started through TestHost.Boot with host commands, with
 * GooglePlayDownloader.ExpansionFolder pointed at a fresh temporary folder. The tests check the
 * folder, the returned log and the scene. One starts with the folder empty and expects a fetch;
 * the other starts with both files present. Dispose sets the folder back from the UNITY_OBB_FOLDER
 * environment variable, resets the device, and deletes the folder and the prefs file.
 */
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
        private readonly string m_Prefs = TestHost.Fresh();

        public ObbTests()
        {
            GooglePlayDownloader.ExpansionFolder = m_Folder;
        }

        public void Dispose()
        {
            GooglePlayDownloader.ExpansionFolder = Environment.GetEnvironmentVariable("UNITY_OBB_FOLDER");
            Device.Reset();
            Directory.Delete(m_Folder, true);
            File.Delete(m_Prefs);
        }

        [Fact]
        public void EmptyFolderFetchesTheMainFileThenOpensItAndTheTitlePageComesUp()
        {
            // The log holds everything printed during the boot and the commands.
            string log = TestHost.Boot("wait 5", "screen");

            Assert.True(File.Exists(Path.Combine(m_Folder, "main.obb")));
            Assert.Contains("fetch obb", log);
            Assert.Contains("downloading file://" + Path.Combine(m_Folder, "main.obb"), log);
            Assert.Contains("load asset bundle", log);
            // Once the bundle is loaded, the loader's object is gone from the scene.
            Assert.Null(GameObject.Find("AndroidObbLoader"));
            Assert.Contains("Play GUITexture", log);
            Assert.Empty(Device.Exceptions);
        }

        [Fact]
        public void FilesAlreadyThereLoadWithoutAFetchAndPauseIsLogged()
        {
            // Both files exist before boot, so the loader has nothing to fetch.
            File.WriteAllText(Path.Combine(m_Folder, "main.obb"), "assets");
            File.WriteAllText(Path.Combine(m_Folder, "patch.obb"), "patch");
            string log = TestHost.Boot("pause", "resume", "wait 1");

            Assert.DoesNotContain("fetch", log);
            Assert.Contains("pause Status TRUE", log);
            Assert.Contains("pause Status FALSE", log);
            Assert.Contains("load asset bundle", log);
            // Scene index 1 is loaded, so the loader moved on after the pause and resume.
            Assert.Equal(1, Application.loadedLevel);
        }
    }
}
