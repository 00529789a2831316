// Stand-in for Unity's Social API over the device's sign-in platform: sign-in succeeds, and reports are logged.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static LocalUser localUser { get; } = new LocalUser();

        /// <summary>
        /// Answers whether the user is signed in.
        /// </summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("social: score " + score + " to " + board + (localUser.authenticated ? "" : " refused, not signed in"));
            callback(localUser.authenticated);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("social: progress " + progress + " to " + achievementID + (localUser.authenticated ? "" : " refused, not signed in"));
            callback(localUser.authenticated);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public class LocalUser
    {
        public bool authenticated;

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Debug.Log("social: signed in");
            callback(true);
        }
    }
}
