// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform, and the GooglePlayGames.BasicApi
// namespace the scripts import): a plain sign-in service on this machine. Activate makes it Social.Active; the local
// player (the machine's user name) signs in, unless the device is offline (StandIn.Device.Offline): then sign-in and
// every report fail. Each callback is answered on the next frame, as a network service's answer comes back later.
// Achievement progress and scores are logged and kept in memory while signed in; LoadAchievements answers every
// achievement this game has on the service (its configuration, held here), completed when reported at 100 during this
// run; the native UIs log that they opened. A reset of the device drops the player and what was reported.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform s_Instance;

        // the service's configuration for this game: its achievements, each with the id "ACHIEVEMENT_ID_<name>"
        private static readonly string[] s_Achievements =
        {
            "First3StarGame", "FindOptionScreen", "FindGameCenterScreen", "HitAnAnimalWithTheFence", "CompleteGoalWithDazedAnimal",
            "CompleteLevelUsingMoreThan20Fences", "CompleteTwoGoalAreasAtTheSameTime", "CompleteThreeGoalAreasAtTheSameTime",
            "GoalWithTwoAreas", "GoalWithThreeAreas", "KnockTwoAnimalsOutAtTheSameTime", "KnockThreeAnimalsOutAtTheSameTime",
            "LoseThreeStarsInThreeSeconds", "CompleteTutorial", "CompleteWorld1", "CompleteWorld2", "CompleteWorld3",
            "WatchedIntroVideo", "World1TwoStarsOrBetterOnEveryLevel", "World1ThreeStarsOnEveryLevel",
            "World2TwoStarsOrBetterOnEveryLevel", "World2ThreeStarsOnEveryLevel", "World3TwoStarsOrBetterOnEveryLevel",
            "World3ThreeStarsOnEveryLevel"
        };

        private readonly LocalUser m_LocalUser = new LocalUser();
        private readonly Dictionary<string, double> m_Progress = new Dictionary<string, double>();
        private readonly Dictionary<string, long> m_Scores = new Dictionary<string, long>();

        static PlayGamesPlatform()
        {
            StandIn.Device.Resetting += () => s_Instance = null;
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Activate()
        {
            if (s_Instance == null)
            {
                s_Instance = new PlayGamesPlatform();
            }
            Social.Active = s_Instance;
            Debug.Log("[social] activate Play Games");
            return s_Instance;
        }

        public ILocalUser localUser
        {
            get { return m_LocalUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            string percent = progress.ToString(CultureInfo.InvariantCulture);
            if (!Reported("report progress " + achievementID + " " + percent, callback))
            {
                return;
            }
            m_Progress[achievementID] = Math.Max(Progress(achievementID), progress);
            Engine.Answer(() => callback(true));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!Reported("report score " + board + " " + score, callback))
            {
                return;
            }
            m_Scores[board] = score;
            Engine.Answer(() => callback(true));
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            var achievements = new IAchievement[0];
            if (Reported("load achievements", null))
            {
                achievements = s_Achievements.Select(name => "ACHIEVEMENT_ID_" + name).Select(id => (IAchievement)new Achievement(id, Progress(id))).ToArray();
            }
            Engine.Answer(() => callback(achievements));
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("[social] show achievements UI");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[social] show leaderboards UI");
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            Debug.Log("[social] show leaderboard UI " + leaderboardId);
        }

        private double Progress(string achievementID)
        {
            double progress;
            m_Progress.TryGetValue(achievementID, out progress);
            return progress;
        }

        private bool Reported(string what, Action<bool> callback)
        {
            if (!m_LocalUser.authenticated || StandIn.Device.Offline)
            {
                Debug.Log("[social] " + what + " failed: " + (StandIn.Device.Offline ? "offline" : "not signed in"));
                if (callback != null)
                {
                    Engine.Answer(() => callback(false));
                }
                return false;
            }
            Debug.Log("[social] " + what);
            return true;
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated;

            public void Authenticate(Action<bool> callback)
            {
                bool online = !StandIn.Device.Offline;
                Engine.Answer(() =>
                {
                    authenticated = online;
                    Debug.Log(online ? "[social] signed in " + Environment.UserName : "[social] sign-in failed: offline");
                    callback(online);
                });
            }
        }

        private class Achievement : IAchievement
        {
            private readonly double m_PercentCompleted;

            public Achievement(string id, double percentCompleted)
            {
                this.id = id;
                m_PercentCompleted = percentCompleted;
            }

            public string id { get; private set; }

            public bool completed
            {
                get { return m_PercentCompleted >= 100.0; }
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    // Where the plug-in reads data from; present so the scripts' `using GooglePlayGames.BasicApi;` resolves.
    public enum DataSource
    {
        ReadCacheOrNetwork,
        ReadNetworkOnly
    }
}
