// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform, and the GooglePlayGames.BasicApi
// namespace the scripts import): a plain sign-in service on this machine. Activate makes it Social.Active; the local
// player (the machine's user name) signs in at once; achievement progress and scores are logged and kept in memory
// while signed in, and LoadAchievements answers the achievements reported so far; the native UIs log that they
// opened. A reset of the device drops the player and what was reported.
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
            double kept;
            m_Progress.TryGetValue(achievementID, out kept);
            m_Progress[achievementID] = Math.Max(kept, progress);
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!Reported("report score " + board + " " + score, callback))
            {
                return;
            }
            m_Scores[board] = score;
            callback(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            Debug.Log("[social] load achievements: " + m_Progress.Count);
            callback(m_Progress.Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray());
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

        private bool Reported(string what, Action<bool> callback)
        {
            if (!m_LocalUser.authenticated)
            {
                Debug.Log("[social] " + what + " failed: not signed in");
                callback(false);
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
                authenticated = true;
                Debug.Log("[social] signed in " + Environment.UserName);
                callback(true);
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
