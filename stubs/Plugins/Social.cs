// Stand-in for Unity's social API: UnityEngine.Social, which forwards to the active platform (Social.Active, set by
// GooglePlayGames.PlayGamesPlatform.Activate and cleared by a reset of the device), the UnityEngine.SocialPlatforms
// interfaces the scripts reach (ISocialPlatform, ILocalUser, IAchievement), and
// UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static Social()
        {
            StandIn.Device.Resetting += () => Active = null;
        }

        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Active.LoadAchievements(callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        // Game Center exists on iOS only; elsewhere, as on this device, the banner setting does nothing.
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }
    }
}
