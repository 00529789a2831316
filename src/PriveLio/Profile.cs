using System;
using UnityEngine;

namespace PriveLio
{
    /// <summary>
    /// What the platform knows of this install, kept in PlayerPrefs.
    /// </summary>
    public static class Profile
    {
        public static bool IsDummyAD { get; set; }

        public static string ADID
        {
            get { return Stored("PROFILE_ADID", () => Guid.NewGuid().ToString()); }
        }

        public static string InstallTimeStr
        {
            get { return Stored("PROFILE_INSTALL_TIME", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); }
        }

        public static string InstallVersion
        {
            get { return Stored("PROFILE_INSTALL_VERSION", () => Application.version); }
        }

        /// <summary>
        /// The value kept under key, written at first use.
        /// </summary>
        static string Stored(string key, Func<string> firstValue)
        {
            if(!PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.SetString(key, firstValue());
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetString(key);
        }
    }
}
