/*
 * Schedules a local reminder with a random message, at most once per stored period, and records
 * the fire day in PlayerPrefs. Unregister cancels it and clears that record.
 */
using PriveLio;
using System;
using UnityEngine;

public class MergeCityAlarm
{
    static string[] notifications = new string[]
    {
        "What is the next landmark?",
        "It's time to play Merge City.",
        "Are you bored? How about playing Merge City?",
        "The city is under construction. Show your ability.",
        "Build your city in beautiful nature.",
    };

    public static void Register()
    {
        string regDateString = PlayerPrefs.GetString("LOCAL_NOTIFICATION", string.Empty);
        bool isFirstNotification = false;
        if (regDateString == string.Empty)
        {
            isFirstNotification = true;
        }
        else
        {
            if (DateTime.TryParse(regDateString, out DateTime regDate))
            {
                // The stored value is the fire day at midnight, so a new reminder is scheduled
                // only once at least two whole days have passed since that midnight.
                isFirstNotification = (DateTime.Now - regDate).Days > 1;
            }
            else
            {
                isFirstNotification = true;
            }
        }
        if (isFirstNotification == true)
        {
            string title = "MERGE CITY";
            string description = notifications[UnityEngine.Random.Range(0,notifications.Length)];
            DateTime date = DateTime.Now.AddDays(1);
            // Fires tomorrow at hour 18 with the current minute: called at 09:42, it fires at
            // 18:42 the next day.
            DateTime fireTime = new DateTime(date.Year, date.Month, date.Day, 18, date.Minute, 0);
            Alarm.Register("MergeCityAlarm", title, description, fireTime, false);
            PlayerPrefs.SetString("LOCAL_NOTIFICATION", fireTime.ToString("yyyy/MM/dd 00:00:00"));
            PlayerPrefs.Save();
        }
    }

    public static void Unregister()
    {
        Alarm.Unregister("MergeCityAlarm");
        // Removing the key lets the next Register schedule again immediately.
        PlayerPrefs.DeleteKey("LOCAL_NOTIFICATION");
        PlayerPrefs.Save();
    }
}
