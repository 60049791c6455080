using System;
using System.IO;
using System.Linq;
using RenmeRia;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // the cross-promotion library (001_RenmeRia): page addresses, popup gates, counting, client behaviour;
    // the promotion server is a temporary folder answering through the WWW stand-in
    public class PromoTests : IDisposable
    {
        /// <summary>
        /// Base that every page address is expected to start with while the manager is enabled;
        /// tests compare whole URLs against it.
        /// </summary>
        private const string Host = "http://crosspromo-int.garroza-digital.example";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and served
        /// answers cannot carry over.
        /// </summary>
        private readonly string m_Folder = Directory.CreateTempSubdirectory("promo").FullName;
        /// <summary>
        /// Fresh resets the device and returns the new PlayerPrefs path, which Dispose deletes.
        /// </summary>
        private readonly string m_Prefs = TestHost.Fresh();
        private readonly StringWriter m_Log = new StringWriter();
        /// <summary>
        /// Kept so Dispose can restore the real console; otherwise later tests would keep writing
        /// into this instance's log.
        /// </summary>
        private readonly TextWriter m_Console = Console.Out;

        public PromoTests()
        {
            WWW.AnswersFolder = m_Folder;
            RDWebManager.Enabled = true;
            RDWebManager.AppID = "abc";
            // Null pause and impression times stand for no earlier pause or popup, so the
            // app-start count and the seconds-between gate begin open.
            RDWebManager.lastAppPause = null;
            RDWebManager.lastPopupImpression = null;
            RDDataManager.LanguageCode = null;
            // From here on every line the game prints lands in m_Log.
            Console.SetOut(m_Log);
        }

        public void Dispose()
        {
            Console.SetOut(m_Console);
            // Offline is device-wide and one test turns it on, so it is switched back for the next
            // test.
            Device.Offline = false;
            WWW.AnswersFolder = null;
            // Recursive, so the services subfolder written by Serve goes too.
            Directory.Delete(m_Folder, true);
            File.Delete(m_Prefs);
        }

        private string[] Opened()
        {
            return m_Log.ToString().Split('\n').Where(l => l.StartsWith("[url] ")).Select(l => l.Substring(6).TrimEnd('\r')).ToArray();
        }

        /// <summary>
        /// Builds the same PlayerPrefs key the manager uses for a path of names, so tests read and
        /// write its entries.
        /// </summary>
        private static string Key(params string[] path) { return RDWebManager.GetKey(path); }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists, so Serve can be called again to
        /// replace the answer.
        /// </summary>
        private void Serve(string json)
        {
            Directory.CreateDirectory(Path.Combine(m_Folder, "services"));
            File.WriteAllText(Path.Combine(m_Folder, "services", "client_behaviour_v1"), json);
        }

        [Fact]
        public void MoreGamesAndNewsAddressesCarryAppDeviceLanguageAndCountry()
        {
            Device.Language = SystemLanguage.German;
            RDWebManager.OpenMoreGames();
            RDWebManager.OpenNews();
            // German yields language=de and country=DE; installedApps stays empty.
            const string query = "?app=abc&device=StandIn&language=de&country=DE&installedApps=";
            Assert.Equal(new[] { Host + "/services/moregames/moregames_v1.html" + query, Host + "/services/news/news_v1.html" + query }, Opened());
        }

        [Fact]
        public void DisabledOpensTheFixedAddresses()
        {
            RDWebManager.Enabled = false;
            RDWebManager.OpenMoreGames();
            RDWebManager.OpenNews();
            // Disabled, both calls open fixed addresses with no query.
            Assert.Equal(new[] { "http://appstore.com/GarrozaDigitalGmbH", "http://www.garroza-games.example" }, Opened());
        }

        [Fact]
        public void PopupIndexGoesUpAndIsSavedOnlyWhenThePageOpened()
        {
            Assert.True(RDWebManager.OpenPopup());
            Assert.True(RDWebManager.OpenPopupWithOnlineCheck());
            Assert.True(RDWebManager.OpenPopup());
            RDWebManager.Enabled = false;
            Assert.False(RDWebManager.OpenPopup());
            // Each address ends with its index, read after "&index=", which is seven characters
            // long.
            Assert.Equal(new[] { "0", "1", "2" }, Opened().Select(u => u.Substring(u.IndexOf("&index=") + 7)));
            // Three pages used indices 0, 1 and 2, and the stored value is the last one, 2; the
            // disabled call opened nothing and left it.
            Assert.Equal(2, PlayerPrefs.GetInt("RDWebManagerDailyPopupKey"));
            RDWebManager.Enabled = true;
            Device.Offline = true;
            // Offline, the online-check variant refuses: no fourth page and the stored index stays
            // 2.
            Assert.False(RDWebManager.OpenPopupWithOnlineCheck());
            Assert.Equal(3, Opened().Length);
            Assert.Equal(2, PlayerPrefs.GetInt("RDWebManagerDailyPopupKey"));
        }

        [Fact]
        public void AppStartsAreCountedAndShowThePopupAfterTheDelayTheServerSet()
        {
            // Served threshold of two app starts and a delay of three seconds before the popup.
            Serve("{\"popups\":{\"enabled\":true,\"usageEvents\":{\"appStarts\":2,\"sessionLength\":3}}}");
            RDWebManager.NotifyAboutAppStart(false);
            Assert.Equal(1, PlayerPrefs.GetInt(Key("usage", "usageEvents", "appStarts")));
            RDWebManager.NotifyAboutAppStart(true);
            RDWebManager.NotifyAboutAppStart(false);
            // Neither the call with true nor the call right after it raised the count.
            Assert.Equal(1, PlayerPrefs.GetInt(Key("usage", "usageEvents", "appStarts")));
            // A pause eleven seconds back lets the next start count again, reaching the threshold
            // of 2.
            RDWebManager.lastAppPause = DateTime.Now.AddSeconds(-11);
            RDWebManager.NotifyAboutAppStart(false);
            Assert.Equal(2, PlayerPrefs.GetInt(Key("usage", "usageEvents", "appStarts")));
            // 2.9 seconds is just under the served delay of 3; the further 0.2 crosses it.
            Device.Wait(2.9f);
            Assert.Empty(Opened());
            Device.Wait(0.2f);
            Assert.Single(Opened(), u => u.StartsWith(Host + "/services/popups/popup_v1.html?app=abc&") && u.EndsWith("&index=0"));
            // Showing the popup resets the start counter to 0.
            Assert.Equal(0, PlayerPrefs.GetInt(Key("usage", "usageEvents", "appStarts")));
        }

        [Theory]
        [InlineData("none", true)]
        [InlineData("enabled", false)]
        [InlineData("userType", false)]
        [InlineData("country", false)]
        [InlineData("language", false)]
        [InlineData("impressions", false)]
        [InlineData("dayWindowOver", true)]
        [InlineData("secondsBetween", false)]
        public void EachGateOfShowPopupCanStopIt(string gate, bool opens)
        {
            // Each row sets exactly one gate to its failing value; "none" leaves all open, and the
            // open values match the fresh device's English language.
            PlayerPrefs.SetString(Key("popups", "enabled"), gate == "enabled" ? "false" : "true");
            PlayerPrefs.SetString(Key("popups", "userSegmentation", "userType"), gate == "userType" ? "paying" : "nonPaying");
            PlayerPrefs.SetString(Key("popups", "userSegmentation", "countries"), gate == "country" ? "FR,IT" : "US,DE");
            PlayerPrefs.SetString(Key("popups", "userSegmentation", "languages"), gate == "language" ? "fr,it" : "en,de");
            // A seven-day window allowing one impression, at least 60 seconds apart.
            PlayerPrefs.SetFloat(Key("popups", "frequency", "days"), 7);
            PlayerPrefs.SetFloat(Key("popups", "frequency", "impressions"), 1);
            PlayerPrefs.SetFloat(Key("popups", "frequency", "secondsBetweenImpressions"), 60);
            // One impression already used reaches the limit of 1.
            PlayerPrefs.SetInt(Key("usage", "frequency", "impressions"), gate == "impressions" || gate == "dayWindowOver" ? 1 : 0);
            // Ten days back is past the seven-day window, so the used count is reset and the popup
            // opens.
            DateTime resetDate = gate == "dayWindowOver" ? DateTime.Now.AddDays(-10) : DateTime.Now;
            PlayerPrefs.SetString(Key("usage", "frequency", "lastResetDate"), resetDate.ToString("yyyy-MM-dd"));
            if (gate == "secondsBetween")
                RDWebManager.lastPopupImpression = DateTime.Now.AddSeconds(-30);

            Assert.Equal(opens, RDWebManager.ShowPopup());
            Assert.Equal(opens ? 1 : 0, Opened().Length);
            if (opens)
                Assert.Equal(1, PlayerPrefs.GetInt(Key("usage", "frequency", "impressions")));
        }

        [Fact]
        public void GameEventsAreCountedAndShowThePopupAtTheThresholdForTheUserType()
        {
            PlayerPrefs.SetString(Key("popups", "enabled"), "true");
            PlayerPrefs.SetString(Key("popups", "userSegmentation", "userType"), "paying");
            PlayerPrefs.SetFloat(Key("popups", "gameEvents", "levelCompleted"), 2);
            string count = Key("usage", "gameEvents", "levelCompleted");

            RDWebManager.NotifyAboutGameEvent(GameEvent.levelCompleted);
            // levelFailed has no threshold and is not counted at all: no key is written.
            RDWebManager.NotifyAboutGameEvent(GameEvent.levelFailed);
            Assert.Equal(1, PlayerPrefs.GetInt(count));
            Assert.False(PlayerPrefs.HasKey(Key("usage", "gameEvents", "levelFailed")));
            RDWebManager.NotifyAboutGameEvent(GameEvent.levelCompleted);
            Assert.Equal(2, PlayerPrefs.GetInt(count));
            // The count reached the threshold of 2, yet nothing opened while the manager's user
            // type was not yet set to paying.
            Assert.Empty(Opened());

            RDWebManager.SetUserType(UserType.paying);
            RDWebManager.NotifyAboutGameEvent(GameEvent.levelCompleted);
            // With the user type matching, the next event opens the popup and resets the count to
            // 0.
            Assert.Equal(0, PlayerPrefs.GetInt(count));
            Assert.Single(Opened());
        }

        [Fact]
        public void OnlyANewerNewsDateRaisesOnNewsUpdatedUntilTheNewsIsOpened()
        {
            int raised = 0;
            OnNewsUpdatedHandler handler = () => raised++;
            RDWebManager.OnNewsUpdated += handler;
            try
            {
                // The first date, with none stored, does not raise; nor do the same date again or
                // an older one.
                RDWebManager.CompareLastNewsUpdateDate("2024-05-01T12:00:00");
                RDWebManager.CompareLastNewsUpdateDate("2024-05-01T12:00:00");
                RDWebManager.CompareLastNewsUpdateDate("2024-04-30T12:00:00");
                Assert.Equal(0, raised);
                Assert.False(RDWebManager.NewsUpdated);

                // Only a strictly later date raises the event once and sets NewsUpdated.
                RDWebManager.CompareLastNewsUpdateDate("2024-05-02T08:00:00");
                Assert.Equal(1, raised);
                Assert.True(RDWebManager.NewsUpdated);

                RDWebManager.OpenNews();
                Assert.False(RDWebManager.NewsUpdated);
                // Opening the news clears the flag and stores the later date as the last one seen.
                Assert.Equal("2024-05-02T08:00:00", PlayerPrefs.GetString(Key("news", "lastNewsUpdateDate")));
            }
            finally
            {
                // The event is static, so without this the handler would keep counting in later
                // tests.
                RDWebManager.OnNewsUpdated -= handler;
            }
        }

        [Fact]
        public void TheBehaviourDocumentIsStoredFieldByField()
        {
            // Absent from the served document, this stale value must be removed by the update.
            PlayerPrefs.SetFloat(Key("popups", "frequency", "impressions"), 4);
            Serve("{\"lastNewsUpdateDate\":\"2024-05-01T12:00:00\","
                + "\"moreGames\":{\"appearance\":{\"closeButton\":\"topRight\",\"border\":{\"phone\":10}}},"
                + "\"news\":{\"appearance\":{\"aspectRatio\":{\"tablet\":{\"portrait\":0.75}}}},"
                + "\"popups\":{\"enabled\":false,\"usageEvents\":{\"appStarts\":3},\"userSegmentation\":{\"countries\":\"DE,AT\"}}}");

            RDWebManager.UpdateClientBehaviour();
            // One frame lets the request complete and its answer be stored.
            Device.RunFrames(1);

            Assert.Equal("topRight", PlayerPrefs.GetString(Key("moreGames", "appearance", "closeButton")));
            Assert.Equal(10f, PlayerPrefs.GetFloat(Key("moreGames", "appearance", "border", "phone")));
            Assert.Equal(0.75f, PlayerPrefs.GetFloat(Key("news", "appearance", "aspectRatio", "tablet", "portrait")));
            // Booleans are stored as the strings "true" and "false", numbers as floats.
            Assert.Equal("false", PlayerPrefs.GetString(Key("popups", "enabled")));
            Assert.Equal(3f, PlayerPrefs.GetFloat(Key("popups", "usageEvents", "appStarts")));
            Assert.Equal("DE,AT", PlayerPrefs.GetString(Key("popups", "userSegmentation", "countries")));
            Assert.False(PlayerPrefs.HasKey(Key("popups", "frequency", "impressions")));
            // The top-level news date is stored under the news key.
            Assert.Equal("2024-05-01T12:00:00", PlayerPrefs.GetString(Key("news", "lastNewsUpdateDate")));
        }

        [Fact]
        public void AnUnreachableServerLeavesTheStoredBehaviour()
        {
            PlayerPrefs.SetString(Key("popups", "enabled"), "true");
            PlayerPrefs.SetFloat(Key("popups", "usageEvents", "appStarts"), 3);
            // Without an answers folder the request fails, and no stored field may change.
            WWW.AnswersFolder = null;

            RDWebManager.UpdateClientBehaviour();
            Device.RunFrames(1);

            Assert.Equal("true", PlayerPrefs.GetString(Key("popups", "enabled")));
            Assert.Equal(3f, PlayerPrefs.GetFloat(Key("popups", "usageEvents", "appStarts")));
        }
    }
}
