/*
 * Actions wait in a static list until Update on the one kept component finds them due: queued in
 * an earlier frame, with their time reached. Callers add to the list under its lock, and Update
 * takes due tasks out under it before running them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveLio
{
    /// <summary>
    /// Runs actions on the main thread in a later frame, from one component kept across scenes.
    /// </summary>
    public class TaskManager : MonoBehaviour
    {
        class Task
        {
            public Action action;
            public int frame;
            public float time;
        }

        static readonly List<Task> tasks = new List<Task>();
        static TaskManager instance;

        public static void DoNextFrame(Action action)
        {
            DoSecondsAfter(action, 0f);
        }

        /// <summary>
        /// Queues under a lock, for callbacks that come from the SDKs.
        /// </summary>
        public static void ExecuteOnMainThread(Action action)
        {
            DoSecondsAfter(action, 0f);
        }

        public static void DoSecondsAfter(Action action, float seconds)
        {
            if(instance == null)
            {
                var gameObject = new GameObject("TaskManager");
                DontDestroyOnLoad(gameObject);
                instance = gameObject.AddComponent<TaskManager>();
            }
            lock(tasks)
            {
                // Storing the queuing frame keeps even a zero-second task from running in that
                // same frame.
                tasks.Add(new Task { action = action, frame = Time.frameCount, time = Time.time + seconds });
            }
        }

        void Update()
        {
            List<Task> due;
            lock(tasks)
            {
                // The small tolerance means a task queued at 2.0s for 0.5s runs in the first later
                // frame at 2.5s or after.
                due = tasks.FindAll(t => t.frame < Time.frameCount && t.time <= Time.time + 0.0001f);
                tasks.RemoveAll(due.Contains);
            }
            // Running outside the lock, an action that queues another task adds it for a later
            // frame.
            foreach(var task in due)
            {
                task.action();
            }
        }
    }
}
