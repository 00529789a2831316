// Stand-in for the device's local notifications: registrations are logged by id.
using System;
using UnityEngine;

namespace PriveLio
{
    public static class Alarm
    {
        public static void Register(string id, string title, string description, DateTime fireTime, bool repeat)
        {
            Debug.Log("alarm: " + id + " at " + fireTime.ToString("yyyy/MM/dd HH:mm") + (repeat ? " repeating" : "") + ", " + title + ": " + description);
        }

        public static void Unregister(string id)
        {
            Debug.Log("alarm: " + id + " removed");
        }
    }
}
