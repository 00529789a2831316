/*
 * Wraps Unity's Debug logging. Assert only logs an error when the condition is false; it neither
 * throws nor stops execution.
 */
using UnityEngine;

namespace PriveLio.Diagnostics
{
    public static class Debugger
    {
        public static void Assert(bool condition, string message)
        {
            if(!condition)
            {
                Debug.LogError("Assertion failed: " + message);
            }
        }

        public static void Log(string message) { Debug.Log(message); }
        public static void LogWarning(string message) { Debug.LogWarning(message); }
        public static void LogError(string message) { Debug.LogError(message); }
    }
}
