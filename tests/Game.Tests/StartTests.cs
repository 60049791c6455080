/*
 * Drives the game from a fresh boot through device commands (taps, drags, two-finger swipes, keys,
 * waits, pause and resume) and checks the captured log, the "screen" dump of GUI elements with
 * their rects and textures, and PlayerPrefs. Each test's field initialiser gives it a fresh device
 * and PlayerPrefs file, which Dispose deletes. Prefs the game must find at start are written with
 * SetPrefs before Boot. Coordinates are screen pixels of the title and menu buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using StandIn;
using UnityEngine;
using Xunit;
using static Game.Tests.TestHost;

namespace Game.Tests
{
    // the start and the menus, each job driven from a fresh boot through the device's commands
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Runs Fresh before each test, so device and achievement state start as in a new process.
        /// </summary>
        private readonly string m_Prefs = TestHost.Fresh();

        public void Dispose()
        {
            File.Delete(m_Prefs);
        }

        private static string Boot()
        {
            // Five seconds covers the loading fade and the scene change, as the first test shows
            // with 1.5 plus 3.5 seconds.
            return TestHost.Boot("wait 5");
        }

        private static void SetPrefs(params object[] pairs)
        {
            // Arguments are read two at a time as key then int value; Save writes them before the
            // game boots.
            for (int i = 0; i < pairs.Length; i += 2)
                PlayerPrefs.SetInt((string)pairs[i], (int)pairs[i + 1]);
            PlayerPrefs.Save();
        }

        private static AudioSource Music { get { return GameObject.Find("MusicObject").audio; } }

        [Fact]
        public void BootFadesInTheTitlePageWithMenuMusicAndTheSystemLanguage()
        {
            // German must give the stored locale "Ger".
            Device.Language = SystemLanguage.German;
            string log = TestHost.Boot("wait 1.5");
            Assert.Null(GameObject.Find("LoadingScreen")); // destroyed when the one-second fade reached white
            log += Do("wait 3.5");

            Assert.Contains("load next scene", log);
            Assert.Null(GameObject.Find("AndroidObbLoader"));
            Assert.Contains("[audio] MusicMainMenu (MusicObject)", log);
            Assert.True(Music.isPlaying);
            // One more second finishes the title's fade-in: no Fade element remains and the
            // counter shows 60.00.
            string screen = Do("wait 1", "screen");
            Assert.Contains("FpsCounter GUIText rect=10,620,0,0 text=\"60.00\"", screen);
            foreach (string button in new[] { "Play", "Options", "GameCenter", "Imprint", "MoreGames", "News" })
                Assert.Contains(button + " GUITexture", screen);
            Assert.DoesNotContain("Fade", screen);
            Assert.Equal("Ger", PlayerPrefs.GetString("Locale"));
        }

        // the pages' animator: an animation, or a finished-callback, started from a callback runs in its turn
        [Fact]
        public void AnimationsAndCallbacksStartedFromACallbackRun()
        {
            var animator = new Assets.Scripts.UI.Animator();
            GUITexture first = new GameObject("First").AddComponent<GUITexture>(), second = new GameObject("Second").AddComponent<GUITexture>();
            bool chained = false;
            // The first animation's finished callback starts one on second; three one-second
            // updates must run it through to x = 10.
            animator.Animate(first, 100, 0, 10, 0, texture => animator.Animate(second, 100, 0, 10, 0, null, false), false);
            // A finished-callback that sets another finished-callback, which must still run.
            animator.SetOnFinishedAnimatingCallback(() => animator.SetOnFinishedAnimatingCallback(() => chained = true));
            for (int frame = 0; frame < 3; frame++)
                animator.Update(1);

            Assert.Equal(10, second.pixelInset.x);
            Assert.True(chained);
        }

        [Fact]
        public void TapsOpenEachPageOfTheTitleAndItsBackButtonReturns()
        {
            Boot();
            // Each tap maps to an element that only the page it opens shows.
            var pages = new Dictionary<string, string>
            {
                { "tap 70 70", "ToggleMusic" }, { "tap 190 70", "Leaderboards" }, { "tap 310 70", "ImprintText" }, { "tap 480 310", "WorldSelectStarCounter" }
            };
            foreach (var page in pages)
            {
                string screen = Do(page.Key, "wait 1", "screen");
                Assert.Contains(page.Value, screen);
                Assert.DoesNotContain("Play GUITexture", screen);
                // Every one of these pages has its back button at 70 70, returning to the title.
                Assert.Contains("Play GUITexture", Do("tap 70 70", "wait 1", "screen"));
            }
        }

        [Fact]
        public void EscapeTakesTheBackButtonAndQuitsOnTheTitlePage()
        {
            Boot();
            Do("tap 190 70", "wait 1");
            // Escape on a sub-page acts as its back button and does not quit.
            Assert.Contains("Play GUITexture", Do("key Escape", "wait 1", "screen"));
            Assert.False(Device.HasQuit);
            // On the title page Escape quits.
            Assert.Contains("[quit]", Do("key Escape"));
            Assert.True(Device.HasQuit);
        }

        [Fact]
        public void OptionsTogglesPersistAndALanguageRestartsTheGameInIt()
        {
            Boot();
            // Choosing English at 75 305 restarts the game, and the menu music starts again.
            string log = Do("tap 70 70", "wait 1", "tap 75 305", "wait 5");
            Assert.Contains("[audio] MusicMainMenu (MusicObject)", log); // the same track starts again
            Assert.Contains("Play GUITexture rect=380,260,200,100 texture=Eng_Play", Do("screen"));
            Assert.Equal("Eng_FarmSign", GameObject.Find("FarmSign").renderer.material.mainTexture.name);
            // Taps at 380 490 and 580 490 switch music and sound effects off, stored as 0.
            Do("tap 70 70", "wait 1", "tap 380 490", "tap 580 490");
            Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled"));
            Assert.Equal(0, PlayerPrefs.GetInt("SfxEnabled"));
            Assert.False(Music.isPlaying);

            // Choosing French restarts the game in it; the stored toggles must survive and show as
            // off.
            log = Do("tap 275 305", "wait 5");
            Assert.Contains("load next scene", log);
            Assert.Equal("Frn", PlayerPrefs.GetString("Locale"));
            string screen = Do("tap 70 70", "wait 1", "screen");
            Assert.Contains("ToggleMusic GUITexture rect=300,440,160,100 texture=MusicOff", screen);
            Assert.Contains("ToggleSfx GUITexture rect=500,440,160,100 texture=SfxOff", screen);
            Assert.Contains("LanguageCurrent GUITexture rect=230,260,90,90", screen);
            Assert.Contains("OptionsHeading GUITexture rect=330,560,300,60 texture=Frn_OptionsHeading", screen);
            // Sound effects are off, so tapping gives no effect sound.
            Assert.DoesNotContain("[audio] Sfx", screen);
        }

        [Fact]
        public void InfoPagesReportTheirAchievementsAndOpenTheNativeScreens()
        {
            Boot();
            // Opening the options page reports its achievement at 100.
            Assert.Contains("[social] report progress ACHIEVEMENT_ID_FindOptionScreen 100", Do("tap 70 70", "wait 1", "tap 70 70", "wait 1"));
            // Within the second info page the two taps open the native achievements and
            // leaderboards screens.
            string log = Do("tap 190 70", "wait 1", "tap 330 320", "tap 630 320");
            Assert.Contains("[social] report progress ACHIEVEMENT_ID_FindGameCenterScreen 100", log);
            Assert.Contains("[social] show achievements UI", log);
            Assert.Contains("[social] show leaderboards UI", log);
        }

        [Fact]
        public void TheParentalGateLetsOnlyATwoFingerRightSwipeThrough()
        {
            Boot();
            Assert.Contains("GateText", Do("tap 770 70", "wait 1", "screen"));
            // A tap, a two-finger swipe leftwards and a one-finger drag all fail to pass the gate.
            Assert.DoesNotContain("[url]", Do("tap 400 300", "swipe2 600 300 300 300 0.3", "drag 300 300 700 300 0.3"));
            // Only a two-finger swipe to the right passes: the store search opens and the title
            // returns.
            string log = Do("swipe2 300 300 700 300 0.3", "wait 1", "screen");
            Assert.Contains("[url] market://search?q=pub:Example+Studio", log);
            Assert.Contains("Play GUITexture", log);
            Assert.Contains("[url] http://www.example-studio-games.example/", Do("tap 890 70", "wait 1", "swipe2 300 300 700 300 0.3"));
        }

        [Fact]
        public void WorldSelectCountsStarsSnapsToTheNextWorldAndOpensOnlyUnlockedOnes()
        {
            var beaten = new List<object>();
            // Eight levels of the first world, each with a time of 60000 and 3 stars, give 24
            // stars.
            for (int level = 0; level < 8; level++)
                beaten.AddRange(new object[] { WorldData.GetLevelName(0, level), 60000, WorldData.GetLevelName(0, level) + "_Stars", 3 });
            SetPrefs(beaten.ToArray());
            Boot();

            string screen = Do("tap 480 310", "wait 1", "screen");
            Assert.Contains("WorldSelectStarCounter GUIText rect=470,60,0,0 text=\"24\"", screen);
            Assert.Contains("StarsToUnlock GUIText rect=1430,330,0,0 text=\"48\"", screen);
            // Each leftward drag snaps one world on, so two reach index 2.
            Do("drag 700 300 300 300 0.3", "wait 1.5", "drag 700 300 300 300 0.3", "wait 1.5");
            Assert.Equal(2, PlayerPrefs.GetInt("CurrentWorld"));
            // World 2 is locked, so the tap leaves world select showing.
            Assert.Contains("WorldSelectStarCounter", Do("tap 480 320", "wait 1", "screen"));
            string log = Do("drag 300 300 700 300 0.3", "wait 1.5", "tap 480 320", "wait 1", "screen");
            Assert.Equal(1, PlayerPrefs.GetInt("CurrentWorld"));
            // Back on index 1 the tap opens its level select; the analytics line names it World 2,
            // one-based.
            Assert.Contains("[flurry] event World 2 level select", log);
            Assert.Contains("LevelSelectStarCounter", log);
        }

        [Fact]
        public void LevelSelectShowsProgressSnapsSkipsLockedCardsAndResumesTheMusic()
        {
            // 61234 ms is 61.234 s, shown as "1:01" with ".23".
            SetPrefs("W01_Tut00", 61234, "W01_Tut00_Stars", 2);
            Boot();

            string screen = Do("tap 480 310", "wait 1", "tap 480 320", "wait 1", "screen");
            Assert.Contains("LevelSelectStarCounter GUIText rect=460,60,0,0 text=\"2/72\"", screen);
            Assert.Contains("Stars GUITexture rect=405,180,150,50 texture=2Stars_Normal", screen);
            Assert.Contains("BestTime GUIText rect=520,460,0,0 text=\"1:01\"", screen);
            Assert.Contains("BestTimeMilliseconds GUIText rect=570,460,0,0 text=\".23\"", screen);
            // The card after the beaten level has no padlock; the one after that is locked.
            Assert.Contains("Padlock GUITexture rect=910,270,100,100 texture=none", screen);
            Assert.Contains("Padlock GUITexture rect=1390,270,100,100 texture=Padlock", screen);

            Do("drag 700 300 300 300 0.3", "wait 1.5", "drag 700 300 300 300 0.3", "wait 1.5");
            Assert.Equal(2, PlayerPrefs.GetInt("World00Index"));
            // The card at index 2 is locked, so the tap keeps level select showing without a fade.
            string log = Do("tap 480 320", "wait 1", "screen");
            Assert.Contains("LevelSelectStarCounter", log);
            Assert.DoesNotContain("Fade", log);

            Music.Stop(); // as the system does while the app is away
            // Resuming after a pause must start the stopped music again.
            Do("pause", "resume");
            Assert.True(Music.isPlaying);
        }
    }
}
