/*
 * Supplies the device facts that go into cross-promotion page addresses: a language code that can
 * be set or falls back to the system language, a country code guessed from the system language,
 * and a screen-size device class. All members are static and shared. The language code is cached
 * on first read, while country and device class are recomputed on every read.
 */
using UnityEngine;

namespace RenmeRia
{
	public class RDDataManager
	{
		/// <summary>
		/// Stays null until it is set or first read, and assigning null makes the next read
		/// recompute it from the system language.
		/// </summary>
		public static string _languageCode = null;
		public static string LanguageCode
		{
			get { 
				if(_languageCode==null)
			    {
					_languageCode = GetBackupLanguageCode();
				}
				return _languageCode;
			}
			set { 
				_languageCode=value; 
			}
		}
		
		public static string GetBackupLanguageCode()
		{
			SystemLanguage sysLang = Application.systemLanguage;
			switch(sysLang)
			{
			case SystemLanguage.French:
				return "fr";
			case SystemLanguage.Italian:
				return "it";
			case SystemLanguage.German:
				return "de";
			case SystemLanguage.Spanish:
				return "es";
			case SystemLanguage.Dutch:
				return "nl";
			case SystemLanguage.Swedish:
				return "sv";
			case SystemLanguage.Danish:
				return "da";
			case SystemLanguage.Norwegian:
				return "no";
			case SystemLanguage.Finnish:
				return "fi";
			case SystemLanguage.Czech:
				return "cs";
			case SystemLanguage.Greek:
				return "el";
			case SystemLanguage.Portuguese:
				return "pt";
			case SystemLanguage.Russian:
				return "ru";
			case SystemLanguage.Chinese:
				return "zh-Hans";
			}
			// Every system language not listed above, including English, falls through to "en".
			return "en";
		}
		
		public static string CountryCode
		{
			get 
			{ 
				return GetBackupCountryCode();
			}
		}
		
		public static bool IsAppStoreBuild {
			get {
				return false;
			}
		}

		/// <summary>
		/// Only five languages map to a country, so a Portuguese or Russian system language still
		/// gives "US".
		/// </summary>
		public static string GetBackupCountryCode()
		{
			SystemLanguage sysLang = Application.systemLanguage;
			switch(sysLang)
			{
			case SystemLanguage.German:
				return "DE";
			case SystemLanguage.French:
				return "FR";
			case SystemLanguage.Italian:
				return "IT";
			case SystemLanguage.Spanish:
				return "ES";
			case SystemLanguage.Dutch:
				return "NL";
			}
			
			return "US";
		}
		
		/// <summary>
		/// The longer screen side is used, so orientation doesn't matter. For example, a 640x1136
		/// portrait screen becomes width 1136 and gives iPhone4inch, while 750x1334 falls through
		/// to iPad.
		/// </summary>
		public static DeviceType DeviceType
		{
			get
			{
				int width = Screen.width;
				int height = Screen.height;
				if(width<height)
				{
					int temp = width;
					width=height;
					height=temp;
				}
				if(width<=960)
				{
					return DeviceType.iPhoneClassic;
				}
				if(width==1136)
				{
					return DeviceType.iPhone4inch;
				}
				return DeviceType.iPad;
			}
		}
		
		public static void Log(string message)
		{
			Debug.Log("RDDataManager: "+message);
		}
		
	}
}
