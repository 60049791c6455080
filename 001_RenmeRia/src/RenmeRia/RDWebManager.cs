/*
 * Opens cross-promotion pages in the system browser and decides when a promotional popup is due.
 * Settings read under "popups" keys and counters kept under "usage" keys live in PlayerPrefs, all
 * named through GetKey. Counted app starts and game events raise counters, and once a threshold is
 * reached ShowPopup checks user type, country, language and frequency caps before OpenPopup builds
 * the address with GetURL and opens it. Static flags let the pause and resume caused by leaving
 * for the browser be skipped in the editor, and a pause shorter than ten seconds is not counted as
 * a new start.
 */
using System;
using UnityEngine;

namespace RenmeRia
{
	public class RDWebManager : MonoBehaviour
	{
		/// <summary>
		/// Sent as the app parameter of every page address. GetURL only logs a warning when this is
		/// null or empty, so the default "undefined" passes without notice.
		/// </summary>
		public static string AppID = "undefined";
		/// <summary>
		/// Kept only in memory and set each time a popup opens, so the seconds-between-impressions
		/// cap starts fresh after each launch.
		/// </summary>
		public static Nullable<DateTime> lastPopupImpression;
		public static Nullable<DateTime> lastAppPause;
		/// <summary>
		/// Both flags are set by OpenWebView, and they are cleared only in the editor branch of
		/// NotifyAboutAppStart.
		/// </summary>
		public static bool IgnoreNextAppPause;
		public static bool IgnoreNextAppStart;
		/// <summary>
		/// When false, the more-games and news calls open fixed addresses, and every other entry
		/// point does nothing or returns false.
		/// </summary>
		public static bool Enabled=true;

		/// <summary>
		/// Holds a newer news date found by CompareLastNewsUpdateDate until news is opened. While
		/// it is non-null, NewsUpdated is true.
		/// </summary>
		private static string _lastNewsUpdateDate;
		public static event OnNewsUpdatedHandler OnNewsUpdated;
		
		public static void OpenMoreGames()
		{
			if(!Enabled)
			{
				Application.OpenURL("http://appstore.com/GarrozaDigitalGmbH");
				return;
			}
			bool offline = Application.internetReachability == NetworkReachability.NotReachable;
			string url = GetURL("/services/moregames/moregames_v1.html", AppID, string.Empty);
			
			OpenWebView("moreGames", url, offline);
		}
		
		public static void OpenNews()
		{
			if(!Enabled)
			{
				Application.OpenURL("http://www.garroza-games.example");
				return;
			}
			bool offline = Application.internetReachability == NetworkReachability.NotReachable;
			string url = GetURL("/services/news/news_v1.html", AppID, string.Empty);

			OpenWebView("news", url, offline);
			
			// Stores the pending newer date as the new baseline and clears it, so NewsUpdated
			// turns false after the user has seen the news.
			SaveLastNewsUpdateDate();
		}

		/// <summary>
		/// Sets both ignore flags before leaving the app, because opening the browser pauses and
		/// later resumes it. Returns false only when Enabled is false.
		/// </summary>
		private static bool OpenWebView(string name, string url, bool offline)
		{
			if(!Enabled)
			{
				return false;
			}

			RDDataManager.Log("OpenWebView and ignoring next app pause and start");

			IgnoreNextAppPause=true;
			IgnoreNextAppStart=true;
			
			Application.OpenURL(url);
			
			return true;
		}
		
		// SHOWS POPUP IF YOU SPECIFY ONLINE CHECK
		public static bool OpenPopupWithOnlineCheck()
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				RDDataManager.Log("OpenPopup aborted, because the device is offline");
				return false;
			}
			
			return OpenPopup();
		}
		
		// JUST SHOW POPUP NO ONLINE CHECK
		public static bool OpenPopup()
		{
			if(!Enabled) 
			{ 
				return false; 
			}
			string popupIndexKey = "RDWebManagerDailyPopupKey";
			// The default of -1 makes the first popup send index=0. After that each call sends the
			// stored value plus one: a stored 4 sends 5.
			int popupIndex = PlayerPrefs.GetInt(popupIndexKey, -1);
			popupIndex++;
			if(popupIndex<0)
			{
				popupIndex = 0;
			}
			string url = GetURL("/services/popups/popup_v1.html", AppID, "&index="+popupIndex);
			
			bool opened = OpenWebView("popup", url, false);
			
			// The index is saved only after the page opens, so a failed attempt resends the same
			// index next time.
			if(opened)
			{
				PlayerPrefs.SetInt(popupIndexKey, popupIndex);
				return true;
			}
			else
			{
				RDDataManager.Log("OpenPopup aborted, because another webview is visible");
				return false;
			}
		}
		
		public static string GetURL(string path, string appid, string suffix)
		{
			// Handheld devices send their model name with spaces removed. Other devices send
			// "iPad" or "iPhone", chosen from the screen class.
			string device = "iPhone";
			if(SystemInfo.deviceType==UnityEngine.DeviceType.Handheld)
			{
				device = SystemInfo.deviceModel.Replace(" ", string.Empty);
			}
			else if (RDDataManager.DeviceType == DeviceType.iPad)
			{
				device = "iPad";
			}
			//iPhone, iPhone4inch, iPad

			string protocol = "http" + "://";

			string crosspromoHost = "";
			if (RDDataManager.IsAppStoreBuild) {
				crosspromoHost = "crosspromo.garroza-digital.example";
			} else {
				crosspromoHost = "crosspromo-int.garroza-digital.example";
			}

			if(string.IsNullOrEmpty(AppID))
			{
				RDDataManager.Log("APP ID IS NULL OR EMPTY !!!!");
			}
			// The suffix is appended as is, so it must begin with "&". For example, app "abc" on
			// an iPad with German settings gives the path followed by
			// ?app=abc&device=iPad&language=de&country=DE&installedApps= and then the suffix.
			string url = protocol + crosspromoHost + path + "?app=" + appid + "&device=" + device + "&language=" + RDDataManager.LanguageCode + "&country=" + RDDataManager.CountryCode + "&installedApps=" + string.Empty + suffix;
			RDDataManager.Log("GetURL return url="+url);
			return url;
		}
		
		/// <summary>
		/// Runs its gates in a fixed order: enabled flag, user type, country, language, day window,
		/// impression cap and time gap. Only then does it try to open the page.
		/// </summary>
		public static bool ShowPopup()
		{
			if(!Enabled) 
			{ 
				return false; 
			}
			RDDataManager.Log("RDWebManager.ShowPopup()");

			string enabled = GetPlayerPrefsString("popups", "enabled");
			// A missing key counts as disabled. Any stored value other than "false" lets the popup
			// through.
			if(enabled==null || enabled.Equals("false"))
			{
				RDDataManager.Log("popup is disabled");
				return false;
			}
			
			string userType = GetPlayerPrefsString("popups", "userSegmentation", "userType");
			string allowedLanguages = GetPlayerPrefsString("popups", "userSegmentation", "languages");
			string allowedCountries = GetPlayerPrefsString("popups", "userSegmentation", "countries");
			

			// A missing setting or "all" skips this check. A user never given a type through
			// SetUserType counts as "nonPaying".
			if(userType!=null && !"all".Equals(userType))
			{
				string userTypeRecorded = GetPlayerPrefsString("usage", "userSegmentation", "userType");
				
				if(string.IsNullOrEmpty(userTypeRecorded))
				{
					userTypeRecorded = "nonPaying";
				}
				
				if(!userType.Equals(userTypeRecorded))
				{
					RDDataManager.Log("popup is not displayed because of usertype=" + userTypeRecorded + " does not match " + userType);
					return false;
				}
			}


			// This is a substring test on the whole stored string, so a list such as "DE,FR"
			// admits "DE". A missing key admits every country.
			if(allowedCountries != null && !allowedCountries.Contains(RDDataManager.CountryCode))
			{
				RDDataManager.Log("popup is not displayed because of country="+RDDataManager.CountryCode+" is not in allowed countries="+allowedCountries);
				return false;
			}
			
			if(allowedLanguages != null && !allowedLanguages.Contains(RDDataManager.LanguageCode))
			{
				RDDataManager.Log("popup is not displayed because of language="+RDDataManager.LanguageCode+" not in allowed languages="+allowedLanguages);
				return false;
			}

			
			// Resets the stored date to today and the impression count to 0 when the reset date is
			// missing, can't be parsed, or is older than the day threshold. For example, with
			// days=7 and a reset date 8.5 days back (counted from that day's midnight), 7 is less
			// than 8.5, so the window resets. An exact match does not reset.
			float? dayThreshold = GetPlayerPrefsFloat("popups", "frequency", "days");
			if(dayThreshold!=null)
			{
				string date = GetPlayerPrefsString("usage", "frequency", "lastResetDate");
				DateTime dateResult = new DateTime();

				DateTime now = DateTime.Now;
				bool reset=false;
				
				if(DateTime.TryParseExact(date, "yyyy-MM-dd",  System.Globalization.DateTimeFormatInfo.InvariantInfo,  System.Globalization.DateTimeStyles.None, out dateResult))
				{
					TimeSpan timespan = now.Subtract(dateResult);
					double days = dayThreshold.Value;
					if(days.CompareTo(timespan.TotalDays)==-1)
					{
						reset = true;
					}
				}	
				else
				{
					reset=true;
				}
				
				if(reset)
				{
					string todaysDate = now.ToString("yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
					SetPlayerPrefsString(todaysDate, "usage", "frequency", "lastResetDate");
					SetPlayerPrefsInteger(0, "usage", "frequency", "impressions");
				}
			}
			
			float? impressionThreshold = GetPlayerPrefsFloat("popups", "frequency", "impressions");
			int impressions = 0;
			// With threshold 3 and a count of 3, popups stay blocked until the day window resets.
			// If no day threshold is stored, the count is never reset here.
			if(impressionThreshold!=null)
			{
				impressions = GetPlayerPrefsInteger(0, "usage", "frequency", "impressions");
				if(impressions>=impressionThreshold.Value)
				{
					RDDataManager.Log("popup is not displayed because of frequency capping by impression (impressions="+impressions+",impressionThreshold="+impressionThreshold+")");
					return false;
				}
			}
			
			
			float? secondsBetweenImpressionThreshold = GetPlayerPrefsFloat("popups", "frequency", "secondsBetweenImpressions");
			
			// Skipped until a popup has opened in this session, since lastPopupImpression starts
			// null.
			if(secondsBetweenImpressionThreshold!=null && lastPopupImpression!=null)
			{
				double currentGap = DateTime.Now.Subtract(lastPopupImpression.Value).TotalSeconds;
				if(secondsBetweenImpressionThreshold!=null && currentGap<secondsBetweenImpressionThreshold.Value)
				{
					RDDataManager.Log("popup is not displayed because of frequency capping by seconds between impressions (current gap ="+currentGap+" threshold="+secondsBetweenImpressionThreshold+")");
					return false;
				}
			}
			RDDataManager.Log("Show Popup");
			// Counters change only after a successful open. The impression count is written only
			// when an impression cap is configured, so no count builds up without one.
			if(OpenPopupWithOnlineCheck())
			{
				lastPopupImpression = DateTime.Now;
				
				if(impressionThreshold!=null)
				{
					impressions++;
					SetPlayerPrefsInteger(impressions, "usage", "frequency", "impressions");
				}
				
				return true;
			}
			else
				return false;
		}
		
		/// <summary>
		/// pause is true when the app goes to the background and false when it starts or resumes. A
		/// pause only records its time. A resume counts as a start only when no pause was recorded
		/// or the pause lasted at least ten seconds.
		/// </summary>
		public static void NotifyAboutAppStart(bool pause)
		{
			if(!Enabled) 
			{ 
				return; 
			}
			
			if(Application.isEditor)
			{
				if(pause)
				{
					if(IgnoreNextAppPause)
					{
						IgnoreNextAppPause = false;
						return;
					}
				}
				else
				{
					if(IgnoreNextAppStart)
					{
						IgnoreNextAppStart=false;
						return;
					}
				}
			}

			if(pause)
			{
				RDDataManager.Log("RDWebManager.NotifyAboutAppStart() saving app pause time");
				lastAppPause = DateTime.Now;
				return;
			}


			if(lastAppPause!=null)
			{
				double pauseTimeDiff = DateTime.Now.Subtract(lastAppPause.Value).TotalSeconds;

				if(pauseTimeDiff<10)
				{
					RDDataManager.Log("RDWebManager.NotifyAboutAppStart() app was paused for "+pauseTimeDiff.ToString("#0.00")+" seconds => IGNORING the App Start");
					return;
				}
				else
				{
					RDDataManager.Log("RDWebManager.NotifyAboutAppStart() app was paused for "+pauseTimeDiff.ToString("#0.00")+" seconds => proper App Start");
				}
			}
			else
			{
				RDDataManager.Log("RDWebManager.NotifyAboutAppStart() first App Start");
			}

			
			// Every counted start asks RDWebManagerAsyncTask to refresh client behaviour, even
			// when no popup thresholds are stored.
			UpdateClientBehaviour();
			
			float? appStartsThreshold = GetPlayerPrefsFloat("popups", "usageEvents", "appStarts");
			float? sessionLength = GetPlayerPrefsFloat("popups", "usageEvents", "sessionLength");

			// Starts are counted only when both settings exist and sessionLength isn't negative.
			if(appStartsThreshold!=null && sessionLength!=null && sessionLength.Value>=0)
			{
				
				int appStarts = GetPlayerPrefsInteger(0, "usage", "usageEvents", "appStarts");
				
				appStarts++;
				SetPlayerPrefsInteger(appStarts, "usage", "usageEvents", "appStarts");
				
				RDDataManager.Log("RegisterAppStart: NotifyAboutAppStart() appStarts=" + appStarts + " appStartsThreshold= " + appStartsThreshold + " sessionLength=" + sessionLength);
				if(appStartsThreshold!=null && appStarts>=appStartsThreshold.Value)
				{
					// The cast truncates, so a stored 30.9 becomes 30.
					int sessionDelayTime = (int)sessionLength.Value;
					
					RDWebManagerAsyncTask.Instance.ShowPopupWithDelay(sessionDelayTime);
				}
			}
		}

		/// <summary>
		/// Clears the app-start count only when a popup was actually shown. Otherwise the count
		/// keeps growing, and each later counted start schedules another delayed popup.
		/// </summary>
		public static void PopupWasDisplayed(bool displayed)
		{
			if(displayed)
			{
				SetPlayerPrefsInteger(0, "usage", "usageEvents", "appStarts");
			}
		}
		
		/// <summary>
		/// Each event name has its own count under usage_gameEvents_&lt;name&gt;. If no threshold
		/// is stored (-1), nothing is counted or saved. With threshold 5, the fifth event tries
		/// ShowPopup and the count drops to 0 if a popup opened. Otherwise 5 is stored, and every
		/// later event tries again.
		/// </summary>
		public static void NotifyAboutGameEvent(GameEvent gameEvent)
		{
			if(!Enabled) 
			{ 
				return; 
			}
			
			RDDataManager.Log("RDWebManager.NotifyAboutGameEvent(" + gameEvent.ToString() + ")");
			
			
			int amount = 0;
						
			int? amountResult = GetPlayerPrefsInteger("usage", "gameEvents", gameEvent.ToString());
			
			if(amountResult!=null)
			{
				amount = amountResult.Value;
			}
			
			amount++;

			float threshold = GetThresholdForGameEvent(gameEvent);

			RDDataManager.Log("RDWebManager.RegisterGameEvent(" + gameEvent.ToString() + ")  Threshold Check with amount=" + amount + " threshold=" + threshold);

			if(threshold>0)
			{
				if(amount>=threshold)
				{
					if(ShowPopup())
					{
						amount=0;
					}
				}
				
				SetPlayerPrefsInteger(amount, "usage", "gameEvents", gameEvent.ToString());

			}
		}
		
		private static float GetThresholdForGameEvent(GameEvent gameEvent)
		{
			string key = GetKey("popups", "gameEvents", gameEvent.ToString());
			float threshold = -1;
			if(PlayerPrefs.HasKey(key))
			{
				threshold = PlayerPrefs.GetFloat(key);
			}
			return threshold;
		}
		
		/// <summary>
		/// Stores the enum name as text, which ShowPopup compares exactly against the configured
		/// user type.
		/// </summary>
		public static void SetUserType(UserType userType)
		{
			if(!Enabled) 
			{ 
				return; 
			}
			
			SetPlayerPrefsString(userType.ToString(), "usage", "userSegmentation", "userType");
		}
		
		private static void SaveLastNewsUpdateDate()
		{
			SaveLastNewsUpdateDate(_lastNewsUpdateDate);
			
			_lastNewsUpdateDate=null;
		}
		
		private static void SaveLastNewsUpdateDate(string lastNewsUpdateDate)
		{
			if(!string.IsNullOrEmpty(lastNewsUpdateDate))
			{
				string key = RDWebManager.GetKey("news", "lastNewsUpdateDate");
				PlayerPrefs.SetString(key, lastNewsUpdateDate);
				
				PlayerPrefs.Save();
			}
		}
		
		public static bool NewsUpdated
		{
			get
			{
				return _lastNewsUpdateDate!=null;
			}
		}

		/// <summary>
		/// Dates use the form yyyy-MM-ddTHH:mm:ss. If no baseline is stored, the first parsed date
		/// becomes the baseline without raising the event. A strictly later date is kept pending
		/// and raises OnNewsUpdated, but the stored baseline changes only when OpenNews runs.
		/// </summary>
		public static void CompareLastNewsUpdateDate(string lastNewsUpdateDateString)
		{
			DateTime newUpdateDate = new DateTime();
			string format = "yyyy-MM-ddTHH:mm:ss";

			if(DateTime.TryParseExact(lastNewsUpdateDateString, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out newUpdateDate))
			{
				RDDataManager.Log("RDWebManagerAsyncTask: lastNewsUpdateDate parsed as " + newUpdateDate);
				string key = RDWebManager.GetKey("news", "lastNewsUpdateDate");
				string oldlastNewsUpdateDateString = PlayerPrefs.GetString(key, null);
				
				DateTime oldDate = new DateTime();
				if(DateTime.TryParseExact(oldlastNewsUpdateDateString, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out oldDate))
				{
					TimeSpan diff = newUpdateDate.Subtract(oldDate);
					if(diff.TotalSeconds>0)
					{
						RDDataManager.Log("News was UPDATED from " + oldlastNewsUpdateDateString + " to " + lastNewsUpdateDateString + " with diff=" + diff);
						_lastNewsUpdateDate = lastNewsUpdateDateString;

						if(OnNewsUpdated!=null)
						{
							OnNewsUpdated();
						}
					}
					else
					{
						RDDataManager.Log("News was NOT UPDATED from " + oldlastNewsUpdateDateString + " to " + lastNewsUpdateDateString + " with diff=" + diff);
					}
				}
				else
				{
					RDDataManager.Log("Storing FIRST news update date =" + lastNewsUpdateDateString);
					SaveLastNewsUpdateDate(lastNewsUpdateDateString);
				}
			}
			else
			{
				RDDataManager.Log("RDWebManagerAsyncTask: could NOT parsed lastNewsUpdateDate=" + lastNewsUpdateDateString);
			}
		}
				
		public static void UpdateClientBehaviour()
		{
			RDWebManagerAsyncTask.Instance.UpdateClientBehaviour();
		}
		
		/// <summary>
		/// For example, ("popups", "frequency", "days") gives "RDWebManager_popups_frequency_days".
		/// </summary>
		public static string GetKey(params string[] path)
		{
			return "RDWebManager_" + string.Join("_", path);
		}
		
		/// <summary>
		/// Returns defaultValue only when the key is absent. A stored 0 is returned as 0.
		/// </summary>
		private static int GetPlayerPrefsInteger(int defaultValue, params string[] path)
		{
			int? playerprefsInteger  = GetPlayerPrefsInteger(path);
			if(playerprefsInteger!=null)
			{
				return playerprefsInteger.Value;
			}
			return defaultValue;
		}
		
		/// <summary>
		/// HasKey lets callers tell a missing setting (null) from a stored zero.
		/// </summary>
		private static int? GetPlayerPrefsInteger(params string[] path)
		{
			string key = GetKey(path);
			if(PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetInt(key);
			}
			return null;
		}
		
		private static string GetPlayerPrefsString(params string[] path)
		{
			string key = GetKey(path);
			if(PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetString(key);
			}
			return null;
		}
		
		/// <summary>
		/// A null result is how every threshold check above treats a setting as turned off.
		/// </summary>
		private static float? GetPlayerPrefsFloat(params string[] path)
		{
			string key = GetKey(path);
			if(PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetFloat(key);
			}
			return null;
		}
		
		/// <summary>
		/// Saves right away, so counters survive if the app is killed before quitting normally.
		/// </summary>
		private static void SetPlayerPrefsInteger(int integer, params string[] path)
		{
			string key = GetKey(path);
			PlayerPrefs.SetInt(key, integer);
			PlayerPrefs.Save();
		}
		
		private static void SetPlayerPrefsString(string text, params string[] path)
		{
			string key = GetKey(path);
			PlayerPrefs.SetString(key, text);
			PlayerPrefs.Save();
		}
	}
}
