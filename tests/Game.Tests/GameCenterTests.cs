using System;
using System.IO;
using System.Linq;
using Assets.Scripts;
using GooglePlayGames;
using StandIn;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Game.Tests
{
    public class GameCenterTests : IDisposable
    {
        private readonly string m_Prefs = TestHost.Fresh();

        public void Dispose()
        {
            File.Delete(m_Prefs);
        }

        // after sign-in the platform's achievements (reported by their ids) and the device's are synced both ways
        [Fact]
        public void AchievementsLoadedAfterSignInAreSyncedBothWays()
        {
            PlayerPrefs.SetInt("Achievements004", 1); // HitAnAnimalWithTheFence, won on this device only
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(success => { });
            Device.RunFrames(1); // the service answers on a later frame
            Social.ReportProgress("ACHIEVEMENT_ID_FindOptionScreen", 100.0, success => { }); // won on another device
            Social.ReportProgress("ACHIEVEMENT_ID_HitAnAnimalWithTheFence", 50.0, success => { });

            GameCenterManager.Initialise();
            Device.RunFrames(2);

            Assert.Equal(1, PlayerPrefs.GetInt("Achievements001"));
            IAchievement[] loaded = null;
            Social.LoadAchievements(achievements => loaded = achievements);
            Device.RunFrames(1);
            Assert.True(loaded.Single(a => a.id == "ACHIEVEMENT_ID_HitAnAnimalWithTheFence").completed);
        }
    }
}
