// Stand-in for Unity's runtime services: time, input, scenes, application, screen, log, the device spinner and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; internal set; }

        /// <summary>
        /// Every frame is a fixed 1/60 s, so runs are repeatable.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float time { get { return frameCount / 60f; } }
        /// <summary>
        /// Follows the fixed frame clock instead of the wall clock that Unity uses, so it does not
        /// move between frames.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
    }

    public enum KeyCode
    {
        None,
        Escape,
        Alpha1,
        Alpha2,
        LeftControl,
        RightControl,
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
    }

    public class AsyncOperation : YieldInstruction
    {
        readonly string sceneName;

        internal AsyncOperation(string sceneName)
        {
            this.sceneName = sceneName;
        }

        public float progress { get; private set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// Climbs to 0.9 over three frames and holds there until activation is allowed.
        /// </summary>
        internal void Advance()
        {
            if(progress < 0.9f)
            {
                progress = Math.Min(0.9f, progress + 0.3f);
                return;
            }
            if(allowSceneActivation)
            {
                Engine.operations.Remove(this);
                Engine.LoadScene(sceneName);
                progress = 1f;
                isDone = true;
            }
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>
        /// A fixed string, where Unity returns the version set in the project's build settings.
        /// </summary>
        public static string version { get { return "1.0.0"; } }
        public static string persistentDataPath { get { return Directory.GetCurrentDirectory(); } }

        public static NetworkReachability internetReachability
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static void Quit()
        {
            Debug.Log("application: quit");
            // PlayerPrefs are not written here, unlike Unity, which saves them when the
            // application quits.
            Engine.QuitRequested = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes, where Unity reports the real screen or window.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        public static float dpi { get { return 320f; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[log] " + message); }
        public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Console.WriteLine("[error] " + message); }
    }

    public enum AndroidActivityIndicatorStyle
    {
        DontShow = -1,
        Large = 0,
        InversedLarge = 1,
        Small = 2,
        InversedSmall = 3,
    }

    /// <summary>
    /// The device's activity spinner, logged.
    /// </summary>
    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
        {
            Debug.Log("spinner style: " + style);
        }

        public static void StartActivityIndicator()
        {
            Debug.Log("spinner: started");
        }
    }

    /// <summary>
    /// A real HTTP GET on a background thread; waits in a coroutine until it ends.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly Task request;

        public WWW(string url)
        {
            request = Task.Run(async () =>
            {
                try
                {
                    text = await client.GetStringAsync(url);
                }
                catch(Exception e)
                {
                    error = e.Message;
                }
            });
        }

        public string text { get; private set; }
        public string error { get; private set; }

        public override bool keepWaiting { get { return !request.IsCompleted; } }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation(sceneName);
            Engine.operations.Add(operation);
            return operation;
        }
    }
}
