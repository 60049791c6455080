/*
 * Downloads this app's client behaviour JSON and copies selected nested values into PlayerPrefs,
 * and it also schedules delayed popups. A singleton object created on first use runs the download
 * coroutine that UpdateClientBehaviour starts. SyncField uses GetObject to walk fixed key paths,
 * then stores each value whose JSON type matches or deletes its stored key. After syncing, the
 * news update date goes to RDWebManager and PlayerPrefs is saved. ShowPopupWithDelay and ShowPopup
 * share the isPopupScheduled flag, so only one delayed popup is pending at a time.
 */
using System;
using System.Collections;
using UnityEngine;

namespace RenmeRia
{
	public class RDWebManagerAsyncTask : MonoBehaviour
	{
		#region vars declarations
		// ---------------------------------------------------------
		
		private bool isPopupScheduled;
		
		// ---------------------------------------------------------
		#endregion
		
		#region OOP methodes
		// ---------------------------------------------------------
		
		private static RDWebManagerAsyncTask _singleton = null;
		
		public static RDWebManagerAsyncTask Instance
		{
			get
			{
				// The instance is created on first access with its own GameObject, and
				// DontDestroyOnLoad keeps it across scene loads so coroutines and Invoke calls
				// started on it survive a scene change.
				if(_singleton == null)
				{
					GameObject singletonObject = new GameObject();
					_singleton = singletonObject.AddComponent<RDWebManagerAsyncTask>();
					singletonObject.name = "RDWebManagerAsyncTask";
					DontDestroyOnLoad(_singleton);
				}
				
				return _singleton;
			}
		}

		// ---------------------------------------------------------
		#endregion
		
		#region PUBLIC methodes
		// ---------------------------------------------------------

		public void UpdateClientBehaviour()
		{
			// The download runs as a coroutine on this object, so it continues over later frames
			// while the caller returns at once.
			StartCoroutine(UpdateClientBehaviourData());
		}
		
		// ---------------------------------------------------------
		#endregion
		
		
		#region YIELD methodes
		// ---------------------------------------------------------


		////////
		//JSON//
		////////

		private IEnumerator UpdateClientBehaviourData()
		{
			string json = null;

			string url = RDWebManager.GetURL("/services/client_behaviour_v1", RDWebManager.AppID, string.Empty);

			// www
			WWW www = new WWW(url);

			// wait until finished
			while (!www.isDone) 
			{
				RDDataManager.Log("still downloading " + www.progress);

				// Yielding the WWW object lets Unity resume this coroutine once the request is
				// done.
				yield return www;
			}
			// On an error json stays null, and a successful body is decoded as UTF-8.
			if (!String.IsNullOrEmpty(www.error)) {
				RDDataManager.Log("error = " + www.error);
			} else if (www.bytes != null) {
				json = System.Text.Encoding.UTF8.GetString(www.bytes);
			}
			www.Dispose();


			if (json == null) {
				RDDataManager.Log ("RDWebManagerAsyncTask: DOWNLOADING FAILED!");
			} else {
				RDDataManager.Log ("RDWebManagerAsyncTask: Downloaded JSON = " + json);
			}
			
			JSONObject root = new JSONObject (json);
			// Stopping here skips every SyncField call, so previously stored values stay as they
			// were.
			if (root == null || root.type == JSONObject.Type.NULL) {
				RDDataManager.Log ("RDWebManagerAsyncTask: json is null or empty => STOP updating data");
				yield break;
			}
			
			
			//-----------------------------------------------------------------
			
			string[] elements = new string[]{ "moreGames", "news", "popups" };
			// Each of the three sections gets the same eight appearance fields, 24 calls in all,
			// such as news/appearance/border/tablet.
			foreach(string element in elements)
			{
				SyncField(root, JSONObject.Type.NUMBER, element, "appearance", "aspectRatio", "phone", "landscape");
				SyncField(root, JSONObject.Type.NUMBER, element, "appearance", "aspectRatio", "phone", "portrait");
				SyncField(root, JSONObject.Type.NUMBER, element, "appearance", "aspectRatio", "tablet", "landscape");
				SyncField(root, JSONObject.Type.NUMBER, element, "appearance", "aspectRatio", "tablet", "portrait");

				SyncField(root, JSONObject.Type.STRING, element, "appearance", "closeButton");

				SyncField(root, JSONObject.Type.STRING, element, "appearance", "gravity");

				SyncField(root, JSONObject.Type.NUMBER, element, "appearance", "border", "phone");
				SyncField(root, JSONObject.Type.NUMBER, element, "appearance", "border", "tablet");
			}
			
			// The popup-only settings follow, and each value must match the type passed in or its
			// stored key is removed.
			SyncField(root, JSONObject.Type.BOOL, "popups", "enabled");
			
			SyncField(root, JSONObject.Type.NUMBER, "popups", "usageEvents", "appStarts");
			SyncField(root, JSONObject.Type.NUMBER, "popups", "usageEvents", "sessionLength");
			
			SyncField(root, JSONObject.Type.NUMBER, "popups", "gameEvents", "levelCompleted");
			SyncField(root, JSONObject.Type.NUMBER, "popups", "gameEvents", "levelFailed");
            SyncField(root, JSONObject.Type.NUMBER, "popups", "gameEvents", "levelUp");
			SyncField(root, JSONObject.Type.NUMBER, "popups", "gameEvents", "primaryQuestsCompleted");
			SyncField(root, JSONObject.Type.NUMBER, "popups", "gameEvents", "secondaryQuestsCompleted");
            
			SyncField(root, JSONObject.Type.NUMBER, "popups", "frequency", "days");
			SyncField(root, JSONObject.Type.NUMBER, "popups", "frequency", "impressions");
			SyncField(root, JSONObject.Type.NUMBER, "popups", "frequency", "secondsBetweenImpressions");
			
			SyncField(root, JSONObject.Type.STRING, "popups", "userSegmentation", "languages");
			SyncField(root, JSONObject.Type.STRING, "popups", "userSegmentation", "countries");
			SyncField(root, JSONObject.Type.STRING, "popups", "userSegmentation", "userType");
			
			SyncField(root, JSONObject.Type.STRING, "appIds");
			
			//-----------------------------------------------------------------
			
			string lastNewsUpdateDateString = GetFieldAsString(root, "lastNewsUpdateDate");
			// This is passed on even when null, which GetFieldAsString returns if the root or
			// field is absent.
			RDWebManager.CompareLastNewsUpdateDate(lastNewsUpdateDateString);
			
			
			//-----------------------------------------------------------------
			
			PlayerPrefs.Save();
			RDDataManager.Log("RDWebManagerAsyncTask => UpdateClientBehaviourData");
		}
		
		/// <summary>
		/// Copies one JSON value into PlayerPrefs under the key that RDWebManager.GetKey builds
		/// from the same path. Strings are stored as they are, numbers as float, and bools as the
		/// text "true" or "false". Any other case (null root, missing path, type mismatch, or a
		/// string whose str is null) deletes the key, so settings the server drops do not linger
		/// from an earlier sync.
		/// </summary>
		private void SyncField(JSONObject obj, JSONObject.Type type, params string[] names)
		{
			string key = RDWebManager.GetKey(names);
			
			if(obj != null)
			{
				JSONObject field = GetObject(obj, names);
				if(field != null && field.type == type)
				{
					if(field.type == JSONObject.Type.STRING && field.str != null)
					{
						PlayerPrefs.SetString(key, field.str);
						return;
					}
					else if(field.type == JSONObject.Type.NUMBER)
					{
						PlayerPrefs.SetFloat(key, (float)field.n);
						return;
					}
					else if(field.type == JSONObject.Type.BOOL)
					{
						PlayerPrefs.SetString(key, field.b.ToString().ToLower());
						return;
					}
				}
			}
			
			// remove key
			if(PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}
		}
		
		/// <summary>
		/// Walks the path one name at a time. For ("popups","frequency","days") it returns
		/// root["popups"]["frequency"]["days"], or null as soon as a level lacks the next name. An
		/// empty path returns obj itself.
		/// </summary>
		private JSONObject GetObject(JSONObject obj, params string[] names)
		{
			foreach (String name in names)
			{
				if(obj != null && obj.HasField(name))
				{
					obj = obj.GetField(name);
				}
				else
				{
					return null;
				}
			}
			
			return obj;
		}
		
		/// <summary>
		/// Reads the str of a single top-level field, or returns null when obj or the field is
		/// absent.
		/// </summary>
		private string GetFieldAsString(JSONObject obj, string name)
		{
			if(obj != null)
			{
				JSONObject field = obj.GetField(name);
				if(field != null)
				{
					return field.str;
				}
			}
			return null;
		}

		// ---------------------------------------------------------
		#endregion

		
		#region POPUPS
		// ---------------------------------------------------------
		
		public void ShowPopupWithDelay(int seconds)
		{
			// The flag blocks a second Invoke while one is pending, so repeated calls do not queue
			// several popups.
			if(!isPopupScheduled)
			{
				RDDataManager.Log("RDWebManagerAsyncTask.ShowPopupWithDelay("+seconds+")");
				isPopupScheduled = true;
				
				// Invoke looks up ShowPopup by its name string, so renaming that method silently
				// stops the popup.
				Invoke("ShowPopup", seconds);
			}
			else
			{
				RDDataManager.Log("RDWebManagerAsyncTask.ShowPopupWithDelay(x) is IGNORED because popup is ALREADY SCHEDULED");
			}
		}
		
		private void ShowPopup() 
		{
			// The flag is cleared first so the next ShowPopupWithDelay call is accepted.
			// RDWebManager is then told whether the popup actually appeared.
			isPopupScheduled = false;
			bool popupWasDisplayed = RDWebManager.ShowPopup();
			RDWebManager.PopupWasDisplayed(popupWasDisplayed);
		}
		
		// ---------------------------------------------------------
		#endregion
	}
}
