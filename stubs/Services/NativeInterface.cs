// Stand-in for the publisher's device bridge: locale, bundle version and tablet check.
using System;
using System.Globalization;
using UnityEngine;

namespace PriveLio
{
    public static class NativeInterface
    {
        /// <summary>
        /// The current culture as language_REGION, for example en_US.
        /// </summary>
        public static string GetCurrentLocaleID()
        {
            var culture = CultureInfo.CurrentCulture.Name;
            return culture.Length == 0 ? "en_US" : culture.Replace('-', '_');
        }

        public static string GetBundleVersion()
        {
            return Application.version;
        }

        /// <summary>
        /// A screen diagonal of seven inches or more.
        /// </summary>
        public static bool IsTablet()
        {
            return Math.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi >= 7.0;
        }
    }
}
