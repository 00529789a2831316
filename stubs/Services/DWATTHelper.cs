// Stand-in for the publisher's analytics service: each event is logged.
using UnityEngine;

namespace PriveLio
{
    public static class DWATTHelper
    {
        public static void logEvent(string eventName, object[] values)
        {
            Debug.Log("dwatt: " + eventName + " " + string.Join(",", values));
        }
    }
}
