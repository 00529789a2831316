/*
 * Loads the PlatformContext asset from Resources on first use and caches it; if the asset is
 * missing, each access loads again. SafeCallback invokes a callback only when it is not null. The
 * context records which store the build is for.
 */
using System;
using UnityEngine;

namespace PriveLio
{
    public static class Platform
    {
        static PlatformContext info;

        public static PlatformContext Info
        {
            get { return info ?? (info = Resources.Load<PlatformContext>("PlatformContext")); }
        }

        public static void SafeCallback<T>(Action<T> callback, T value)
        {
            if(callback != null)
            {
                callback(value);
            }
        }
    }

    public class PlatformContext : ScriptableObject
    {
        public enum StoreType
        {
            None,
            GoogleStore,
            AppleStore,
            AmazonStore,
        }

        public StoreType storeType;
    }
}
