// Stand-in for the Flurry analytics Android plug-in (FlurryAndroid, global namespace): logs the session start and
// each event with its parameters, one line each.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryAndroid
{
    public static void onStartSession(string apiKey, bool initializeAds, bool enableTestAds)
    {
        Debug.Log("[flurry] session start " + apiKey);
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        var pairs = parameters.Select(p => p.Key + "=" + p.Value);
        Debug.Log("[flurry] event " + eventName + " {" + string.Join(", ", pairs) + "}");
    }
}
