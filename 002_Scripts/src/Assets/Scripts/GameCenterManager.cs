/*
 * Tracks achievements and leaderboard times for the active social platform and keeps them in
 * PlayerPrefs so that progress made while signed out is kept. Initialise loads the saved
 * achievement flags once and starts sign-in. A successful sign-in reconciles achievements with the
 * platform in both directions, resends queued scores, and then runs any pending follow-up. Times
 * reported while signed out are appended to one PlayerPrefs string of "|name:score" entries, and
 * each entry is removed once the platform confirms it. Two tables map enum and level names to
 * platform ids, and m_Authenticated decides whether a report is sent now or queued.
 */
namespace Assets.Scripts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using GooglePlayGames;
    using GooglePlayGames.BasicApi;
    using UnityEngine;
    using UnityEngine.SocialPlatforms;
    using UnityEngine.SocialPlatforms.GameCenter;

    /// <summary>
    /// Enables the various games to report Achievements and check if achievements have been reported.
    /// </summary>
    public static class GameCenterManager
    {
        /// <summary>
        /// Member names double as keys into m_LeaderboardIds, and ReportNewBestTime casts a world
        /// number straight to this type, so 0 gives world01 and 2 gives world03.
        /// </summary>
        public enum LeaderboardEnum
        {
            world01,
            world02,
            world03
        }

        /// <summary>
        /// The numeric values form PlayerPrefs keys, so changing one leaves saved progress under a
        /// key that is no longer read; 3 and 7 to 9 have no member, and names must match the keys
        /// of m_AchievementIds for their ids to resolve.
        /// </summary>
        public enum AchievementsEnum
        {
            First3StarGame = 0,
            FindOptionScreen = 1,
            FindGameCenterScreen = 2,
            HitAnAnimalWithTheFence = 4,
            CompleteGoalWithDazedAnimal = 5,
            CompleteLevelUsingMoreThan20Fences = 6,
            CompleteTwoGoalAreasAtTheSameTime = 10,
            CompleteThreeGoalAreasAtTheSameTime = 11,
            GoalWithTwoAreas = 12,
            GoalWithThreeAreas = 13,
            KnockTwoAnimalsOutAtTheSameTime = 14,
            KnockThreeAnimalsOutAtTheSameTime = 15,
            LoseThreeStarsInThreeSeconds = 16,
            CompleteTutorial = 17,
            CompleteWorld1 = 18,
            CompleteWorld2 = 19,
            CompleteWorld3 = 20,
            WatchedIntroVideo = 21,
            World1TwoStarsOrBetterOnEveryLevel = 22,
            World1ThreeStarsOnEveryLevel = 23,
            World2TwoStarsOrBetterOnEveryLevel = 24,
            World2ThreeStarsOnEveryLevel = 25,
            World3TwoStarsOrBetterOnEveryLevel = 26,
            World3ThreeStarsOnEveryLevel = 27
        }

        /// <summary>
        /// Guards Initialise so that loading runs once; a second load would call Dictionary.Add
        /// with existing keys and throw.
        /// </summary>
        private static bool m_Initialised;
        /// <summary>
        /// Set by every sign-in callback, including failed ones, and read to choose between
        /// reporting now and queueing in PlayerPrefs.
        /// </summary>
        private static bool m_Authenticated;
        /// <summary>
        /// Local completion flags, filled by LoadAchievementsFromPlayerPrefs, so indexing this
        /// before Initialise throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<AchievementsEnum, bool> m_Achievements = new Dictionary<AchievementsEnum, bool>();
        /// <summary>
        /// Serialises the read-modify-write of the queued-scores string between queueing and
        /// removal.
        /// </summary>
        private static readonly object m_UnreportedLeaderboardScorePrefsLockObject = new object();
        /// <summary>
        /// Every integer from 0 to 40 is loaded, so flags also exist for numbers that have no named
        /// member.
        /// </summary>
        private const int ACHIEVEMENT_COUNT = 41;
        /// <summary>
        /// Keys are LeaderboardEnum names and level names; a name missing here is sent to the
        /// platform unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> m_LeaderboardIds = new Dictionary<string, string>
        {
            {"world01", "LEADERBOARD_ID_world01"},
            {"world02", "LEADERBOARD_ID_world02"},
            {"world03", "LEADERBOARD_ID_world03"},

            {"W01_Tut00", "LEADERBOARD_ID_W01_Tut00"},
            {"W01_Tut04", "LEADERBOARD_ID_W01_Tut04"},
            {"W01_Tut05", "LEADERBOARD_ID_W01_Tut05"},
            {"W01_Tut06", "LEADERBOARD_ID_W01_Tut06"},
            {"Path_1Fence", "LEADERBOARD_ID_Path_1Fence"},
            {"Path_ParkThePig", "LEADERBOARD_ID_Path_ParkThePig"},
            {"Fence_TriAgain", "LEADERBOARD_ID_Fence_TriAgain"},
            {"Path_Amazing", "LEADERBOARD_ID_Path_Amazing"},
            {"Fence_TriIng", "LEADERBOARD_ID_Fence_TriIng"},
            {"Path_FirstAid", "LEADERBOARD_ID_Path_FirstAid"},
            {"Fence_TightSqueeze", "LEADERBOARD_ID_Fence_TightSqueeze"},
            {"ShakeToWake", "LEADERBOARD_ID_ShakeToWake"},
            {"Path_TwinLengths", "LEADERBOARD_ID_Path_TwinLengths"},
            {"Fence_OverTheHedge", "LEADERBOARD_ID_Fence_OverTheHedge"},
            {"Fence_AlreadyFinished", "LEADERBOARD_ID_Fence_AlreadyFinished"},
            {"Tripod", "LEADERBOARD_ID_Tripod"},
            {"FenceStatic_BaconAndEggs", "LEADERBOARD_ID_FenceStatic_BaconAndEggs"},
            {"Fence_FastFeathers", "LEADERBOARD_ID_Fence_FastFeathers"},

            {"FenceStatic_DavesAndGoliath", "LEADERBOARD_ID_FenceStatic_DavesAndGoliath"},
            {"FenceStatic_ChainReaction", "LEADERBOARD_ID_FenceStatic_ChainReaction"},
            {"FenceStatic_Rebound", "LEADERBOARD_ID_FenceStatic_Rebound"},
            {"Fence_TwosCompany", "LEADERBOARD_ID_Fence_TwosCompany"},
            {"FenceStatic_ReReBound", "LEADERBOARD_ID_FenceStatic_ReReBound"},
            {"Fence_BowlMeOver", "LEADERBOARD_ID_Fence_BowlMeOver"},
            {"JumpAround", "LEADERBOARD_ID_JumpAround"},
            {"ZagZig", "LEADERBOARD_ID_ZagZig"},
            {"OverTheMoon", "LEADERBOARD_ID_OverTheMoon"},
            {"Symmetry", "LEADERBOARD_ID_Symmetry"},
            {"Sorted", "LEADERBOARD_ID_Sorted"},
            {"Just4", "LEADERBOARD_ID_Just4"},
            {"DragRace", "LEADERBOARD_ID_DragRace"},
            {"Pie", "LEADERBOARD_ID_Pie"},
            {"JumpZee", "LEADERBOARD_ID_JumpZee"},
            {"AllApart", "LEADERBOARD_ID_AllApart"},
            {"FastForward", "LEADERBOARD_ID_FastForward"},
            {"Packing", "LEADERBOARD_ID_Packing"},
            {"GoJets", "LEADERBOARD_ID_GoJets"},
            {"MusicalChairs", "LEADERBOARD_ID_MusicalChairs"},
            {"2by2", "LEADERBOARD_ID_2by2"},
            {"BackToBack", "LEADERBOARD_ID_BackToBack"},
            {"Timing", "LEADERBOARD_ID_Timing"},
            {"Orders", "LEADERBOARD_ID_Orders"},
            {"MuddledUp", "LEADERBOARD_ID_MuddledUp"},
            {"Chicino", "LEADERBOARD_ID_Chicino"},
            {"321", "LEADERBOARD_ID_321"},
            {"CornerZ", "LEADERBOARD_ID_CornerZ"},
            {"Trade", "LEADERBOARD_ID_Trade"},

            {"Noah", "LEADERBOARD_ID_Noah"},
            {"ToTheBarn", "LEADERBOARD_ID_ToTheBarn"},
            {"Bodyguard", "LEADERBOARD_ID_Bodyguard"},
            {"Precipitation", "LEADERBOARD_ID_Precipitation"},
            {"Snail", "LEADERBOARD_ID_Snail"},
            {"Mayhem", "LEADERBOARD_ID_Mayhem"},
            {"JumpIn", "LEADERBOARD_ID_JumpIn"},
            {"ChiChicks", "LEADERBOARD_ID_ChiChicks"},
            {"HopSkipJump", "LEADERBOARD_ID_HopSkipJump"},
            {"PickADoor", "LEADERBOARD_ID_PickADoor"},
            {"Borders", "LEADERBOARD_ID_Borders"},
            {"EliteBeat", "LEADERBOARD_ID_EliteBeat"},
            {"Precision", "LEADERBOARD_ID_Precision"},
            {"Realign", "LEADERBOARD_ID_Realign"},
            {"PassingThrough", "LEADERBOARD_ID_PassingThrough"},
            {"Sudoku", "LEADERBOARD_ID_Sudoku"},
            {"SingledOut", "LEADERBOARD_ID_SingledOut"},
            {"Acrobats", "LEADERBOARD_ID_Acrobats"},
            {"Compass", "LEADERBOARD_ID_Compass"},
            {"OddOneOut", "LEADERBOARD_ID_OddOneOut"},
            {"4by4", "LEADERBOARD_ID_4by4"},
            {"NeedForSpeed", "LEADERBOARD_ID_NeedForSpeed"},
            {"Multitask", "LEADERBOARD_ID_Multitask"},
            {"L", "LEADERBOARD_ID_L"},
            {"ProperPlace", "LEADERBOARD_ID_ProperPlace"}
        };

        /// <summary>
        /// Keyed by AchievementsEnum names; OnAchievementsLoadedCallback also searches it by value
        /// to turn a platform id back into an enum.
        /// </summary>
        private static readonly Dictionary<string, string> m_AchievementIds = new Dictionary<string, string>
        {
            {"First3StarGame", "ACHIEVEMENT_ID_First3StarGame"},
            {"FindOptionScreen", "ACHIEVEMENT_ID_FindOptionScreen"},
            {"HitAnAnimalWithTheFence", "ACHIEVEMENT_ID_HitAnAnimalWithTheFence"},
            {"CompleteGoalWithDazedAnimal", "ACHIEVEMENT_ID_CompleteGoalWithDazedAnimal"},
            {"CompleteLevelUsingMoreThan20Fences", "ACHIEVEMENT_ID_CompleteLevelUsingMoreThan20Fences"},
            {"CompleteWorld1", "ACHIEVEMENT_ID_CompleteWorld1"},
            {"CompleteTwoGoalAreasAtTheSameTime", "ACHIEVEMENT_ID_CompleteTwoGoalAreasAtTheSameTime"},
            {"CompleteThreeGoalAreasAtTheSameTime", "ACHIEVEMENT_ID_CompleteThreeGoalAreasAtTheSameTime"},
            {"GoalWithTwoAreas", "ACHIEVEMENT_ID_GoalWithTwoAreas"},
            {"GoalWithThreeAreas", "ACHIEVEMENT_ID_GoalWithThreeAreas"},
            {"KnockTwoAnimalsOutAtTheSameTime", "ACHIEVEMENT_ID_KnockTwoAnimalsOutAtTheSameTime"},
            {"KnockThreeAnimalsOutAtTheSameTime", "ACHIEVEMENT_ID_KnockThreeAnimalsOutAtTheSameTime"},
            {"LoseThreeStarsInThreeSeconds", "ACHIEVEMENT_ID_LoseThreeStarsInThreeSeconds"},
            {"FindGameCenterScreen", "ACHIEVEMENT_ID_FindGameCenterScreen"},
            {"CompleteWorld2", "ACHIEVEMENT_ID_CompleteWorld2"},
            {"CompleteWorld3", "ACHIEVEMENT_ID_CompleteWorld3"},
            {"World1TwoStarsOrBetterOnEveryLevel", "ACHIEVEMENT_ID_World1TwoStarsOrBetterOnEveryLevel"},
            {"World1ThreeStarsOnEveryLevel", "ACHIEVEMENT_ID_World1ThreeStarsOnEveryLevel"},
            {"World2TwoStarsOrBetterOnEveryLevel", "ACHIEVEMENT_ID_World2TwoStarsOrBetterOnEveryLevel"},
            {"World2ThreeStarsOnEveryLevel", "ACHIEVEMENT_ID_World2ThreeStarsOnEveryLevel"},
            {"World3TwoStarsOrBetterOnEveryLevel", "ACHIEVEMENT_ID_World3TwoStarsOrBetterOnEveryLevel"},
            {"World3ThreeStarsOnEveryLevel", "ACHIEVEMENT_ID_World3ThreeStarsOnEveryLevel"},
            {"CompleteTutorial", "ACHIEVEMENT_ID_CompleteTutorial"},
            {"WatchedIntroVideo", "ACHIEVEMENT_ID_WatchedIntroVideo"}
        };

        /// <summary>
        /// Returns the leaderboard id for the specified leaderboard name.
        /// </summary>
        /// <param name="leaderboardName">The name of the leaderboard to return the id of.</param>
        /// <returns>The leaderboard id.</returns>
        private static string GetLeaderboardId(string leaderboardName)
        {
            if (m_LeaderboardIds.ContainsKey(leaderboardName))
            {
                return m_LeaderboardIds[leaderboardName];
            }

            // Fallback: an unknown name, such as a level absent from the table, is used as its own
            // id.
            return leaderboardName;
        }

        /// <summary>
        /// Returns the achievement id for the specified achievement name.
        /// </summary>
        /// <param name="achievementEnum">The name of the achievement to return the id of.</param>
        /// <returns>The achievement id.</returns>
        private static string GetAchievementId(AchievementsEnum achievementEnum)
        {
            if (m_AchievementIds.ContainsKey(achievementEnum.ToString()))
            {
                return m_AchievementIds[achievementEnum.ToString()];
            }

            // As with leaderboards, an enum name with no table entry is sent as the id itself.
            return achievementEnum.ToString();
        }

        /// <summary>
        /// Attempts to report the specified achievement.
        /// </summary>
        /// <param name="achievement">The achievement to report to game centre.</param>
        /// <param name="reportToGameCenter">Indicates whether to report the achievement to game center.</param>
        public static void ReportComplete(AchievementsEnum achievement, bool reportToGameCenter = true)
        {
            // Only the first completion does anything, so repeated calls do nothing.
            if (!m_Achievements[achievement])
            {
                m_Achievements[achievement] = true;
                // The key is the prefix plus the enum value padded to three digits, e.g.
                // HitAnAnimalWithTheFence (4) uses the suffix "004", which matches what
                // LoadAchievementsFromPlayerPrefs reads.
                PlayerPrefConstants.SetInt(PlayerPrefConstants.ACHIEVEMENTS + ((int)achievement).ToString("000"), 1);

                // While signed out, the flag is only saved locally, and the reconciliation after a
                // later sign-in pushes it. Passing false stops a resend when the platform already
                // holds the completion.
                if (m_Authenticated && reportToGameCenter)
                {
                    // 100.0 marks the achievement fully complete; the result is ignored.
                    Social.ReportProgress(GetAchievementId(achievement), 100.0, success => { });
                }
            }
        }

        /// <summary>
        /// Needs to be called at the early stages of the app to make sure the application is logged into game center.
        /// </summary>
        public static void Initialise()
        {
            // Later calls return at once, so sign-in is attempted only on the first call; later
            // attempts come from GoToAchievements or GoToLeaderboards.
            if (!m_Initialised)
            {
                LoadAchievementsFromPlayerPrefs();
                m_Initialised = true;

                // Null means there is no follow-up action after a successful sign-in.
                Authenticate(null);
            }
        }

        /// <summary>
        /// Builds m_Achievements from the ACHIEVEMENTS prefix plus the suffixes 000 through 040.
        /// </summary>
        private static void LoadAchievementsFromPlayerPrefs()
        {
            for (var i = 0; i < ACHIEVEMENT_COUNT; i++)
            {
                var achievementEnum = (AchievementsEnum)i;
                // Any stored value above zero counts as completed; a missing key reads as 0.
                var completed = PlayerPrefConstants.GetIntOrDefault(PlayerPrefConstants.ACHIEVEMENTS + i.ToString("000"), 0) > 0;
                m_Achievements.Add(achievementEnum, completed);
            }
        }

        private static void Authenticate(Action postSuccessfulAuthenticateCallback)
        {
            // The lambda carries the pending action through the asynchronous sign-in so that it
            // runs only on success.
            Social.localUser.Authenticate(success => AuthenticateCallback(success, postSuccessfulAuthenticateCallback));
        }

        private static void AuthenticateCallback(bool result, Action postSuccessfulAuthenticateCallback)
        {
            // Stored even when false, so a failed retry marks the session as signed out.
            m_Authenticated = result;

            if (result)
            {
                OnSuccessfulAuthenticate(postSuccessfulAuthenticateCallback);
            }
        }

        private static void ReportUnreportedScores()
        {
            var unreportedLeaderboards = PlayerPrefConstants.GetStringOrDefault(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES, string.Empty);
            // Example: "|world01:5321|Path_1Fence:48" splits into "world01:5321" and
            // "Path_1Fence:48"; the leading bar yields an empty entry, which RemoveEmptyEntries
            // drops.
            var splits = unreportedLeaderboards.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var split in splits)
            {
                var leaderboardSplits = split.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                // Entries that are not exactly name:score, or whose score fails to parse, are
                // skipped and left in the string.
                if (leaderboardSplits.Length == 2)
                {
                    int score;
                    var parsed = int.TryParse(leaderboardSplits[1], out score);
                    if (parsed)
                    {
                        var leaderboardName = leaderboardSplits[0];
                        // leaderboardName is a fresh local on each iteration, so each callback
                        // removes its own entry.
                        Social.ReportScore(score, GetLeaderboardId(leaderboardName), x => ReportUnreportedScoreCallback(x, leaderboardName));
                    }
                }
            }

            PlayerPrefConstants.SetString(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES, unreportedLeaderboards);
        }

        private static void ReportUnreportedScoreCallback(bool result, string leaderboard)
        {
            if (result)
            {
                // A failed report keeps its entry for the next successful sign-in.
                RemoveUnreportedLeaderboardEntry(leaderboard);
            }
        }

        private static void RemoveUnreportedLeaderboardEntry(string leaderboard)
        {
            lock (m_UnreportedLeaderboardScorePrefsLockObject)
            {
                var existingUnreportedLeaderboards = PlayerPrefConstants.GetStringOrDefault(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES,
                    string.Empty);
                // Removes every "|name:digits" run for this name, e.g. world01 turns
                // "|world01:5321|Path_1Fence:48" into "|Path_1Fence:48", so several queued times
                // for one name are removed together.
                existingUnreportedLeaderboards = Regex.Replace(existingUnreportedLeaderboards, "\\|" + leaderboard + ":[0-9]*",
                    string.Empty);
                PlayerPrefConstants.SetString(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES, existingUnreportedLeaderboards);
            }
        }

        private static void OnSuccessfulAuthenticate(Action postSuccessfulAuthenticateCallback)
        {
            // Lets the platform show its own banner when an achievement completes.
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
            // Reconciliation happens asynchronously in OnAchievementsLoadedCallback.
            Social.LoadAchievements(OnAchievementsLoadedCallback);
            ReportUnreportedScores();

            // Runs only after success, so a failed sign-in started from GoToAchievements or
            // GoToLeaderboards shows no UI.
            if (postSuccessfulAuthenticateCallback != null)
                postSuccessfulAuthenticateCallback();
        }

        /// <summary>
        /// Attempts to report a new score for the specified leaderboard.
        /// </summary>
        /// <param name="worldNumber">The World that needs a new time reported.</param>
        public static void ReportNewBestTime(int worldNumber)
        {
            var leaderboardEnum = (LeaderboardEnum)worldNumber;
            // The time is read from WorldData, not passed in by the caller, before deciding
            // whether to report it or queue it.
            var score = WorldData.GetWorldBestTime(worldNumber);

            if (m_Authenticated)
            {
                var leaderboardId = GetLeaderboardId(leaderboardEnum.ToString());
                // While signed in, the time goes straight to the platform and the result is
                // ignored, so a failed send is not queued.
                Social.ReportScore(score, leaderboardId, x => { });
            }
            else
            {
                lock (m_UnreportedLeaderboardScorePrefsLockObject)
                {
                    var existingUnreportedLeaderboards = PlayerPrefConstants.GetStringOrDefault(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES,
                        string.Empty);
                    // Appends one entry, e.g. world 0 with time 5321 adds "|world01:5321";
                    // ReportUnreportedScores sends it after the next successful sign-in.
                    existingUnreportedLeaderboards += "|" + leaderboardEnum + ":" + score;
                    PlayerPrefConstants.SetString(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES, existingUnreportedLeaderboards);
                }
            }
        }

        /// <summary>
        /// The level name itself serves as the queue key and as the lookup key into
        /// m_LeaderboardIds.
        /// </summary>
        public static void ReportNewBestTime(string levelName, int time)
        {
            if (m_Authenticated)
            {
                var leaderboardId = GetLeaderboardId(levelName);
                Social.ReportScore(time, leaderboardId, x => { });
            }
            else
            {
                lock (m_UnreportedLeaderboardScorePrefsLockObject)
                {
                    var existingUnreportedLeaderboards = PlayerPrefConstants.GetStringOrDefault(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES,
                        string.Empty);
                    // Uses the same queue format as the world overload, e.g. "|Path_1Fence:48".
                    existingUnreportedLeaderboards += "|" + levelName + ":" + time;
                    PlayerPrefConstants.SetString(PlayerPrefConstants.UNREPORTED_LEADERBOARD_SCORES, existingUnreportedLeaderboards);
                }
            }
        }
      
        private static void OnAchievementsLoadedCallback(IAchievement[] achievements)
        {
            foreach (var achievement in achievements)
            {
                // Reverse lookup by value; the matching key is the enum member name, which
                // EnumConverter turns into an AchievementsEnum.
                var achievementName = m_AchievementIds.First(pair => pair.Value == achievement.id).Key;
                var convertedAchievementEnum = EnumConverter<AchievementsEnum>.Convert(achievementName);
                // Two-way sync: completions held only locally are pushed to the platform, and
                // completions held only by the platform are recorded locally without being sent
                // back.
                if (!achievement.completed && m_Achievements[convertedAchievementEnum])
                {
                    Social.ReportProgress(GetAchievementId(convertedAchievementEnum), 100.0, success => { });
                }
                else if (achievement.completed && !m_Achievements[convertedAchievementEnum])
                {
                    ReportComplete(convertedAchievementEnum, false);
                }
            }
        }

        private static void DontCare(bool result)
        {
        }

        /// <summary>
        /// Attempts to show the achievements to the user. Logs the user into gamecenter first if required.
        /// </summary>
        public static void GoToAchievements()
        {
            if (m_Authenticated)
            {
                ShowAchievements();
            }
            else
            {
                // While signed out, ShowAchievements becomes the follow-up of a fresh sign-in
                // attempt.
                Authenticate(ShowAchievements);
            }
        }

        /// <summary>
        /// Attempts to show the leaderboards to the user. Logs the user into gamecenter first if required.
        /// </summary>
        public static void GoToLeaderboards(string leaderBoard)
        {
            if (m_Authenticated)
            {
                ShowLeaderboards(leaderBoard);
            }
            else
            {
                // The lambda keeps the requested leaderboard name until sign-in completes.
                Authenticate(() => ShowLeaderboards(leaderBoard));
            }
        }

        private static void ShowLeaderboards(string leaderBoard)
        {
            // Null opens the list of all leaderboards; otherwise the named one opens after mapping
            // to its id. Both branches cast Social.Active to PlayGamesPlatform, which throws
            // InvalidCastException when another platform is active.
            if (leaderBoard != null)
            {
                var leaderboardId = GetLeaderboardId(leaderBoard);

                ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(leaderboardId);
            }
            else
            {
                ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI();
            }
        }

        private static void ShowAchievements()
        {
            // Uses the generic Social API, unlike the leaderboard view.
            Social.ShowAchievementsUI();
        }
    }
}
