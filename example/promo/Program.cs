// The cross-promotion library (001_RenmeRia) called as an app would call it. The promotion server is
// the folder named by UNITY_WWW_FOLDER (server/ here holds its client behaviour document); every page
// the library opens shows as an "[url] <address>" line.
using System;
using RenmeRia;
using StandIn;
using UnityEngine;

RDWebManager.AppID = "promo-example";
RDWebManager.OnNewsUpdated += () => Console.WriteLine("news updated: NewsUpdated=" + RDWebManager.NewsUpdated);
new GameObject("App").AddComponent<PromoApp>();
Device.Wait(3);                                      // start: behaviour fetched, popup after its delay
Device.Execute("pause", Console.Out);                // a short trip to the background is no new start
Device.Execute("resume", Console.Out);
Device.Wait(1);
RDWebManager.NotifyAboutGameEvent(GameEvent.levelCompleted);
RDWebManager.CompareLastNewsUpdateDate(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
RDWebManager.OpenMoreGames();
RDWebManager.OpenNews();
Console.WriteLine("NewsUpdated=" + RDWebManager.NewsUpdated);

class PromoApp : MonoBehaviour
{
	void Start()
	{
		RDWebManager.NotifyAboutAppStart(false);
	}

	void OnApplicationPause(bool pause)
	{
		RDWebManager.NotifyAboutAppStart(pause);
	}
}
