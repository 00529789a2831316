using PriveLio.Promotion;
using UnityEngine;

namespace PriveLio
{
    /// <summary>
    /// The platform's shared parts: the ad manager and the settings read from Resources.
    /// </summary>
    public static class Context
    {
        static AdManagerV3 adManager;
        static BMPlatform bmPlatform;
        static SocialPlatformBase socialPlatformBase;

        /// <summary>
        /// Made on first use, on an object kept across scenes; its setup runs in Start.
        /// </summary>
        public static AdManagerV3 AdManager
        {
            get
            {
                if(adManager == null)
                {
                    var gameObject = new GameObject("AdManager");
                    Object.DontDestroyOnLoad(gameObject);
                    adManager = gameObject.AddComponent<AdManagerV3>();
                }
                return adManager;
            }
        }

        public static BMPlatform BMPlatform
        {
            get { return bmPlatform ?? (bmPlatform = Resources.Load<BMPlatform>("BMPlatform")); }
        }

        public static SocialPlatformBase SocialPlatformBase
        {
            get { return socialPlatformBase ?? (socialPlatformBase = Resources.Load<SocialPlatformBase>("SocialPlatformBase")); }
        }
    }

    public class BMPlatform : ScriptableObject
    {
        public string appID;
    }

    public class SocialPlatformBase : ScriptableObject
    {
        [System.Serializable]
        public class Entry
        {
            public string id;
        }

        public Entry[] leaderboards;
        public Entry[] achievements;
    }
}
