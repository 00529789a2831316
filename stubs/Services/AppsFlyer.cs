// Stand-in for the AppsFlyer attribution SDK: each event is logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("appsflyer: " + eventName + " " + string.Join(" ", eventValues.Select(v => v.Key + "=" + v.Value)));
    }
}
