/*
 * Levels are played from boot through the menus with host commands such as tap, drag, wait, key,
 * shake, screen and prefs, and the tests assert on the current page, the level engine's state and
 * the printed log. Boot seeds PlayerPrefs so a chosen level is unlocked. Open walks from the title
 * to that level's start page, Start taps once more into play, and Cut, Tap and CutAlongGoal act on
 * the running level. Every Do appends its output to m_Log, so a test can search a whole run, even
 * across a second boot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Scripts;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Game;
using Assets.Scripts.Level.Unity;
using Assets.Scripts.MyMath;
using Box2DX.Common;
using StandIn;
using UnityEngine;
using Xunit;
using static Game.Tests.TestHost;
using Page = MasterController.PageEnum;

namespace Game.Tests
{
    // the levels played from the start as a player would: tap a card, tap to start, draw cuts with drags
    public class PlayTests : IDisposable
    {
        private readonly string m_Prefs = TestHost.Fresh();
        /// <summary>
        /// Collects every command's output for the life of the test instance, including after a
        /// second Boot in the same test.
        /// </summary>
        private readonly StringWriter m_Log = new StringWriter();

        public void Dispose()
        {
            File.Delete(m_Prefs);
        }

        private static MasterController Game { get { return MasterController.Instance; } }

        private static FencedLevel Level { get { return Game.LevelEngine.Level; } }

        /// <summary>
        /// Builds a new list on each read, so an animal taken out of the level, for example into a
        /// barn, no longer appears.
        /// </summary>
        private static List<MovingObject> Animals { get { return Level.Areas.SelectMany(a => a.MovingObjects).ToList(); } }

        // boots the host's two scenes with the first `beaten` levels of world 0 won with three stars
        private void Boot(int beaten, params string[] prefs)
        {
            for (int l = 0; l < beaten; l++)
            {
                PlayerPrefs.SetInt(WorldData.GetLevelName(0, l), 20000);
                PlayerPrefs.SetInt(WorldData.GetLevelName(0, l) + "_Stars", 3);
            }
            foreach (string pref in prefs)
                PlayerPrefs.SetInt(pref.Split('=')[0], int.Parse(pref.Split('=')[1]));
            TestHost.Boot();
            Do("wait 3");
        }

        // runs host commands; returns what they and the game printed
        private string Do(params string[] commands)
        {
            string output = TestHost.Do(commands);
            m_Log.Write(output);
            return output;
        }

        /// <summary>
        /// Counts lines, not occurrences: a line that holds the text twice counts once.
        /// </summary>
        private static int Count(string text, string what)
        {
            return text.Split('\n').Count(line => line.Contains(what));
        }

        // the title's Play button, the world's card (dragging the carousel on), the level's card (the level
        // carousel opens where it was left)
        private string Open(int world, int level)
        {
            Do("tap 480 310", "wait 1");
            for (int w = 0; w < world; w++)
                Do("drag 700 320 300 320", "wait 1.5");
            // The pref key here is "World0" followed by the world number, so world 0 gives
            // "World00Index". It is set before the world card is tapped, so the level carousel
            // opens on the level asked for.
            PlayerPrefs.SetInt("World0" + world + "Index", level);
            // Returns two screen dumps, 0.3 seconds and 2 seconds after the level card tap, so
            // callers see both the loading fade and the start page.
            return Do("tap 480 320", "wait 1.5", "tap 480 320", "wait 0.3", "screen", "wait 1.7", "screen");
        }

        private void Start(int world, int level, int beaten = 0, params string[] prefs)
        {
            Boot(beaten, prefs);
            Open(world, level);
            // From the start page a tap begins play; the assertion stops the test early if play
            // did not begin.
            Do("tap 480 320", "wait 1");
            Assert.Equal(Page.Game, Game.CurrentPage);
        }

        private string Cut(Vec2 from, Vec2 to, float seconds = 0.5f)
        {
            // Each cut is followed by 2 seconds of waiting, so the returned log includes what the
            // cut set off.
            return Do("drag " + Px(from) + " " + Px(to) + " " + seconds, "wait 2");
        }

        private string Tap(Vec2 physics)
        {
            return Do("tap " + Px(physics), "wait 2");
        }

        // a cut along the goal's inner edge x = the goal's largest x
        private string CutAlongGoal()
        {
            // The largest x among the goal's actual points is the inner edge for a goal on the
            // field's right.
            float x = Level.GoalAreas[0].ActualPoints.Max(p => p.X);
            return Cut(new Vec2(x, -30), new Vec2(x, 30));
        }

        // design.md's rules, for every level WorldData lists
        [Fact]
        public void EveryListedLevelIsAPlainPlayableLevel()
        {
            Boot(0);
            // The signed area sets the winding rule below: fences, goals and containers must be
            // positive, and line colliders negative.
            Func<Vec2[], float> area = points => ConcavePolygonUtils.CalculateArea(points.ToList());
            // Passes when each vertex of the polygon is contained in that polygon by
            // SimpleConvexPolyContainsPoint.
            Func<Vec2[], bool> convex = points => points.All(v => MyCollision.SimpleConvexPolyContainsPoint(v, points));
            for (int w = 0; w < WorldData.GetNumWorlds(); w++)
            {
                for (int l = 0; l < WorldData.GetNumLevels(w); l++)
                {
                    string name = WorldData.GetLevelName(w, l);
                    // Levels are read from the resources by name, just as the game loads them.
                    LevelData level = LevelData.CreateLevelData(((TextAsset)Resources.Load("LevelData/" + name)).bytes);
                    Assert.All(level.FenceAreas, f => Assert.True(area(f.Points) > 0, name));
                    Assert.All(level.GoalAreas.Select(g => g.Points).Concat(level.AnimalContainers.Select(c => c.Points)),
                        p => Assert.True(area(p) > 0 && convex(p), name));
                    Assert.All(level.LinesStaticColliders, r => Assert.True(area(r.Points) < 0, name));
                    Assert.NotEmpty(level.MovingObjects);
                    // Every animal must start inside at least one fenced area.
                    Assert.All(level.MovingObjects, m => Assert.Contains(level.FenceAreas,
                        f => MyCollision.ComplexPolygonContainsPoint(m.Position, f.Points.ToList())));
                    // Cast<object> lets goals and containers, two different types, go into one
                    // sequence; together they must not be empty.
                    Assert.NotEmpty(level.GoalAreas.Cast<object>().Concat(level.AnimalContainers));
                    int[] times = level.GameData.TargetStarTimes;
                    // The star times must strictly fall, as 30, 20 and 10 do.
                    Assert.True(times[0] > times[1] && times[1] > times[2], name);
                    Assert.NotEmpty(level.GameData.LocalisedLevelNames["Eng"]);
                }
            }
        }

        [Fact]
        public void LevelStartShowsTheNameInTheLanguageAndATapStartsPlay()
        {
            // Set before boot, so the start page shows the level's German name.
            Device.Language = SystemLanguage.German;
            Boot(1);
            string screen = Open(0, 1);

            Assert.Matches("Fade GUITexture .* texture=Loading_0[0-3]_Normal", screen);
            Assert.Contains("LevelName GUIText rect=420,330,0,0 text=\"Der erste Schnitt\"", screen);
            Assert.Equal(Page.LevelStart, Game.CurrentPage);
            // The level waits paused on its start page until the tap.
            Assert.True(Game.LevelEngine.Paused);
            Do("tap 480 320", "wait 1");
            Assert.Equal(Page.Game, Game.CurrentPage);
            // Play has run for at least part of the 1 second wait after the tap.
            Assert.True(Game.LevelEngine.FinalTimeTaken > 0.3f);
        }

        [Fact]
        public void AnimalsWalkAndBounceOffFencesEachOtherAndHaystacks()
        {
            // Level 20 with 20 levels beaten, so it is unlocked.
            Start(0, 20, 20);
            Vec2[] before = Animals.Select(a => a.Position).ToArray();
            string log = Do("wait 6");

            Assert.Contains("BounceAnimal", log);
            Assert.Contains("BounceFence", log);
            Assert.Contains("[audio] SfxTyreHit", log);
            // Zip pairs each animal with its position before the 6 seconds; each must have moved
            // more than 5 units.
            Assert.All(Animals.Zip(before, (a, b) => (a.Position - b).Length()), moved => Assert.True(moved > 5));
        }

        [Fact]
        public void ACutSplitsTheFieldAndOneThatCrossesNoFenceIsDropped()
        {
            Start(0, 3, 3);
            float x = Level.GoalAreas[0].ActualPoints.Min(p => p.X);
            float top = Level.Areas[0].Points.Max(p => p.Y);

            // ends 2 short of the fences: retried 4 longer at each end
            string log = Cut(new Vec2(x, -top + 2), new Vec2(x, top - 2));
            Assert.Contains("[audio] SfxFenceComplete", log);
            // One particle line for each end of the cut where it met the fence.
            Assert.Equal(2, Count(log, "[particles] Fence_Cut_Particle"));
            Assert.Single(Level.Areas);
            // The remaining field's left edge lies within 0.3 of the cut's x.
            Assert.InRange(Level.Areas[0].Points.Min(p => p.X), x - 0.3f, x + 0.3f);

            List<Vec2> field = Level.Areas[0].Points.ToList();
            // A 6-unit cut at x = 25 reaches no fence, so the field must stay point for point the
            // same.
            log = Cut(new Vec2(25, -3), new Vec2(25, 3));
            Assert.DoesNotContain("SfxFenceComplete", log);
            Assert.Equal(field, Level.Areas[0].Points);
        }

        [Fact]
        public void StarsCountDownAndAnAnimalHitByTheNewFenceCostsOne()
        {
            Start(0, 2, 2);
            int[] times = Game.LevelEngine.TargetStarTimes;
            // Waits half a second past the shortest star time, so exactly one star has gone.
            string log = Do("wait " + (times[2] + 0.5f));
            Assert.Equal(1, Count(log, "SfxStarLost"));
            Assert.Equal(2, Game.GameController.GetNumberStars());

            MovingObject pig = Animals[0];
            List<Vec2> field = Level.Areas[0].Points.ToList();
            // A cut through the pig's x, drawn over 1 second, hits the pig: it is dazed, a second
            // star is lost, and no fence is made.
            log = Cut(new Vec2(pig.Position.X, -30), new Vec2(pig.Position.X, 30), 1f);
            Assert.Equal(MovingObject.MovingObjectState.Dazed, pig.State);
            Assert.Equal(1, Count(log, "SfxStarLost"));
            Assert.Equal(1, Game.GameController.GetNumberStars());
            Assert.DoesNotContain("SfxFenceComplete", log);
            Assert.Equal(field, Level.Areas[0].Points);
        }

        [Fact]
        public void TappingAJumpPadMovesItsAnimalIntoTheGoal()
        {
            Start(1, 0, 8);
            // The pad's physics position is taken from the first child of Touchables.
            Vec2 pad = GameObject.Find("Touchables").transform.GetChild(0).position.ToPhysics();

            string log = Tap(pad);
            Assert.Contains("[audio] SfxJump", log);
            // Every animal is at x greater than -24 after the jump.
            Assert.True(Animals.All(a => a.Position.X > -24));
            Do("wait 1");
            Assert.Equal(Page.GameWon, Game.CurrentPage);
            Assert.All(Animals, a => Assert.Equal(a.Position, a.RenderPosition)); // drawn where it landed
        }

        [Fact]
        public void TappingABarnOpensItsDoorsAndTakesTheAnimalIn()
        {
            // World 2's first level, with 16 levels seeded as beaten.
            Start(2, 0, 16);
            MovingObject cow = Animals[0];
            Vec2 barn = GameObject.Find("Containers").transform.GetChild(0).position.ToPhysics();

            Tap(barn);
            // Animals is rebuilt on each read, so the cow, once taken into the barn, is absent.
            Assert.DoesNotContain(cow, Animals);
            Assert.Equal(Page.GameWon, Game.CurrentPage);
        }

        [Fact]
        public void AShakeDoublesTheAnimalsSpeedOnce()
        {
            Start(0, 1, 1);
            float speed = Animals[0].Velocity.Length();
            string log = Do("shake");

            // Compared to one decimal place.
            Assert.Equal(speed * 2, Animals[0].Velocity.Length(), 1);
            Assert.Equal(1, Count(log, "[audio] SfxGoalComplete")); // the shake sound's clip
        }

        [Fact]
        public void WinningTheWorldsLastLevelSavesAndReportsItThenNextLevelGoesToTheMenu()
        {
            // The last level of world 0; the log joins the cut's output with 2 more seconds.
            Start(0, 23, 23);
            string log = CutAlongGoal() + Do("wait 2");
            string screen = Do("screen");
            string prefs = Do("prefs");

            Assert.Equal(Page.GameWon, Game.CurrentPage);
            Assert.Contains("GameWonTime GUIText rect=420,400,0,0 text=\"0:01\"", screen);
            Assert.Contains("Fence_BowlMeOver_Stars=3", prefs);
            Assert.Matches("Fence_BowlMeOver=[0-9]+", prefs);
            Assert.Contains("W00_Complete=1", prefs);
            // The regular expression allows a carriage return before the newline; the next check
            // strips carriage returns instead.
            Assert.Matches("report score LEADERBOARD_ID_Fence_BowlMeOver [0-9]+\r?\n", log);
            Assert.Contains("report progress ACHIEVEMENT_ID_CompleteWorld1 100\n", log.Replace("\r", ""));

            // The tap at 710,150 leaves the won page; after the world's last level it goes to
            // level select with no level loaded (number -1).
            Do("tap 710 150", "wait 2");
            Assert.Equal(Page.LevelSelect, Game.CurrentPage);
            Assert.Equal(-1, Game.LevelEngine.LevelNumber);
        }

        [Fact]
        public void AnOfflineWinIsQueuedAndReportedOnceAtTheNextOnlineStart()
        {
            // Offline from the first boot, so sign-in fails and nothing is reported.
            Device.Offline = true;
            Start(0, 1, 1);
            CutAlongGoal();
            Do("wait 2");
            Assert.Contains("[social] sign-in failed: offline", m_Log.ToString());
            Assert.DoesNotContain("[social] report", m_Log.ToString());
            // The queue holds exactly one entry, the level name followed by its time.
            Assert.Matches(@"^\|W01_Tut04:[0-9]+$", PlayerPrefs.GetString("ULBS"));
            Assert.Equal(1, PlayerPrefs.GetInt("Achievements000")); // First3StarGame
            // Saved before the prefs file is renewed for the next start.
            PlayerPrefs.Save();

            TestHost.Fresh(m_Prefs); // the next start, online
            Boot(0);
            // Only output after the second start's "activate Play Games" is searched, so reports
            // from the first run cannot match.
            string log = m_Log.ToString().Substring(m_Log.ToString().LastIndexOf("activate Play Games"));
            // The queued score is reported exactly once.
            Assert.Equal(1, Count(log, "[social] report score LEADERBOARD_ID_W01_Tut04"));
            Assert.Contains("[social] report progress ACHIEVEMENT_ID_First3StarGame 100", log);
            Assert.Equal("", PlayerPrefs.GetString("ULBS"));
        }

        // a gold (uncuttable) fence crossing a goal's edge is split there by the tidy-up, and both halves stay gold
        [Fact]
        public void AnUncuttableFenceSplitAtAGoalsEdgeStaysUncuttable()
        {
            Start(0, 1, 1);
            float x = Level.GoalAreas[0].ActualPoints.Max(p => p.X), y = Level.GoalAreas[0].ActualPoints.Average(p => p.Y);
            // A 12 by 5 rectangle whose edge 0, from (x - 2, y) to (x + 10, y), is gold and
            // crosses the goal's edge at x.
            var area = new FencedArea(new[] { new Vec2(x - 2, y), new Vec2(x + 10, y), new Vec2(x + 10, y + 5), new Vec2(x - 2, y + 5) },
                new Dictionary<int, bool> { { 0, true } }, Level);
            // The level engine's private fence model creator is read by reflection and passed to
            // TidyUp.
            var creator = (IFenceModelCreator)typeof(LevelEngine).GetField("m_FenceModelCreator", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Game.LevelEngine);

            area.TidyUp(creator, Level.GoalAreas, Level, false);
            Assert.Equal(x, area.FenceLines[1].Start.X, 3); // split at the goal's edge
            Assert.All(area.FenceLines.Take(2), line => Assert.True(line.Uncuttable));
        }

        [Fact]
        public void AGoalThatCanNoLongerBeMetEndsTheGameAndSavesNothing()
        {
            // the second sheep has not yet wandered into the goal
            Start(0, 21, 21);
            // The only cut closes the goal with just one sheep in it.
            CutAlongGoal();

            Assert.Equal(Page.GameOver, Game.CurrentPage);
            // No prefs key holds this level's name, so neither score nor stars were saved.
            Assert.DoesNotContain("Fence_TwosCompany", Do("prefs"));
        }

        [Fact]
        public void PauseStopsTheClockAndResumeRunsIt()
        {
            Start(0, 1, 1);
            // Escape pauses play; the clock reading is then kept to compare against after 2 more
            // seconds.
            Do("key Escape", "wait 1");
            Assert.Equal(Page.Pause, Game.CurrentPage);
            float paused = Game.LevelEngine.FinalTimeTaken;
            Do("wait 2");
            Assert.Equal(paused, Game.LevelEngine.FinalTimeTaken);

            // The tap at 480,460 resumes play and the clock moves on; the tap at 910,590 pauses
            // again.
            Do("tap 480 460", "wait 1");
            Assert.Equal(Page.Game, Game.CurrentPage);
            Assert.True(Game.LevelEngine.FinalTimeTaken > paused);
            Do("tap 910 590", "wait 1");
            Assert.Equal(Page.Pause, Game.CurrentPage);
        }

        [Fact]
        public void ReplayStartsTheLevelAgainFromItsStart()
        {
            Boot(1);
            Open(0, 1);
            // Read on the start page, before play moves the animal.
            Vec2 start = Animals[0].Position;
            Do("tap 480 320", "wait 1");
            CutAlongGoal();
            // The tap at 480,150 on the won page replays the level.
            Do("wait 2", "tap 480 150", "wait 2");

            Assert.Equal(Page.LevelStart, Game.CurrentPage);
            Assert.Equal(0f, Game.LevelEngine.FinalTimeTaken);
            Assert.Equal(0, Game.LevelEngine.FencesUsed);
            // A field reaching past x = 30 shows the cut was undone.
            Assert.True(Level.Areas.Single().Points.Max(p => p.X) > 30);
            Assert.Equal(start, Animals[0].Position);
        }

        [Fact]
        public void NextLevelLoadsTheFollowingLevel()
        {
            Start(0, 1, 1);
            CutAlongGoal();
            Do("wait 2", "tap 710 150", "wait 2");

            Assert.Equal(Page.LevelStart, Game.CurrentPage);
            Assert.Contains("text=\"Side By Side\"", Do("screen"));
        }

        [Fact]
        public void AWinUnlocksTheNextLevelAndAWorldAtItsStarTotal()
        {
            // 21 stars so far; this level's three make 24
            Start(0, 1, 8, "W01_Tut04=-1", "W01_Tut04_Stars=0");
            CutAlongGoal();
            // The tap at 250,150 on the won page goes to level select.
            Do("wait 2", "tap 250 150", "wait 2");

            Assert.Equal(Page.LevelSelect, Game.CurrentPage);
            Assert.Contains("Padlock GUITexture rect=910,270,100,100 texture=none", Do("screen")); // the next card
            // The tap at 70,70 returns to the world cards.
            Do("tap 70 70", "wait 1");
            Assert.Contains("Padlock GUITexture rect=910,270,100,100 texture=none", Do("screen")); // world 2's card
            // Drags to the second world card and opens it; world numbers count from 0.
            Do("drag 700 320 300 320", "wait 1.5", "tap 480 320", "wait 1.5");
            Assert.Equal(1, Game.GetWorldNumber());
        }

        [Fact]
        public void TheIntroComesBeforeTheFirstLevelAndEscapeLeavesIt()
        {
            Boot(0);
            Open(0, 0);
            // Level 0 opens the intro cut scene, not its start page.
            Assert.Equal(Page.CutScene, Game.CurrentPage);
            Assert.Contains("[audio] MusicMainMenu", Do("key Escape", "wait 2"));
            Assert.Equal(Page.LevelSelect, Game.CurrentPage);

            Assert.DoesNotContain("WatchedIntroVideo", Do("tap 480 320", "wait 5.4")); // the intro's clip, then four seconds
            Do("wait 2.6");
            Assert.Equal(Page.LevelStart, Game.CurrentPage);
            Assert.Contains("text=\"Tutorial\"", Do("screen"));
            // The whole log is searched, since the report may come in any command's output.
            Assert.Contains("ACHIEVEMENT_ID_WatchedIntroVideo", m_Log.ToString());
        }

        [Fact]
        public void TheTutorialStepsThroughItsMessagesAndDemoCutsThenPlayBegins()
        {
            Boot(0);
            Open(0, 0);
            Do("tap 480 320", "wait 2", "tap 480 320", "wait 1");
            // Up to 40 rounds, each dumping the screen and tapping once. It collects, in
            // first-seen order, the first word of each line that starts with digits and a dash,
            // and stops once "10-NowYou" is seen.
            Func<List<string>> stepThrough = () =>
            {
                var shown = new List<string>();
                for (int i = 0; i < 40 && !shown.Contains("10-NowYou"); i++)
                {
                    string screen = Do("screen");
                    shown.AddRange(screen.Split('\n').Select(l => l.Split(' ')[0]).Where(n => Regex.IsMatch(n, "^[0-9]+-")).Except(shown));
                    Do("tap 480 320", "wait 1");
                }
                return shown;
            };
            Assert.Equal(new[] { "0-Before", "1-Fence", "2-Goal", "3-Pig", "4-Aim", "5-Cut", "6-Demo", "8-GoldFence", "10-NowYou" }, stepThrough());
            // The demo cuts completed four fences.
            Assert.Equal(4, Count(m_Log.ToString(), "[audio] SfxFenceComplete"));

            Do("wait 2");
            Assert.Equal(Page.Game, Game.CurrentPage);
            Assert.False(Game.IsPlayingTutorial);
            // Four points beyond |x| = 25 show the field was restored after the demo.
            Assert.Equal(4, Level.Areas[0].Points.Count(p => System.Math.Abs(p.X) > 25)); // the whole field again

            // Escape pauses, then these taps return to the level and start it, which plays the
            // tutorial again from its first message.
            Do("key Escape", "wait 1", "tap 480 260", "wait 2", "tap 480 320", "wait 2");
            Assert.True(Game.IsPlayingTutorial);
            Assert.Contains("0-Before", Do("screen"));

            // Steps through the messages again; only reaching play matters here.
            stepThrough();
            CutAlongGoal();
            // Wins, taps next level, then starts it.
            Do("wait 2", "tap 710 150", "wait 2", "tap 480 320", "wait 1");
            string next = Do("screen"); // the star countdown the tutorial hid is back on the next level
            Assert.All(new[] { "Star1", "Star2", "Star3" }, star => Assert.Contains(star + " GUITexture", next));
        }
    }
}
