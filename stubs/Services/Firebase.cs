// Stand-in for the Firebase Analytics SDK: each event is logged.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        readonly string text;

        public Parameter(string parameterName, string parameterValue) { text = parameterName + "=" + parameterValue; }
        public Parameter(string parameterName, long parameterValue) { text = parameterName + "=" + parameterValue; }
        public Parameter(string parameterName, double parameterValue) { text = parameterName + "=" + parameterValue; }

        public override string ToString() { return text; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>
        /// Nothing is sent anywhere here, unlike the real SDK, which queues events for upload.
        /// </summary>
        public static void LogEvent(string name)
        {
            Debug.Log("firebase: " + name);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Debug.Log("firebase: " + name + " " + string.Join(" ", parameters.Select(p => p.ToString())));
        }
    }
}
