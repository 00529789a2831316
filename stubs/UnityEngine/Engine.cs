// Stand-in for the Unity engine's player loop, for the host and the tests: frames, messages, coroutines, input and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingWake = new List<MonoBehaviour>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static int suspended;
        internal static bool makingTemplates;

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static readonly List<KeyCode> presses = new List<KeyCode>();
        static readonly List<Vector2> clicks = new List<Vector2>();

        /// <summary>
        /// Set by Application.Quit; the host ends its loop.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        #region Host

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>
        /// Destroys every root object not kept on load, then builds the scene and wakes what it made.
        /// </summary>
        public static void LoadScene(string name)
        {
            foreach(var gameObject in objects.ToArray())
            {
                if(gameObject.transform.parent == null && !gameObject.keepOnLoad)
                {
                    Destroy(gameObject);
                }
            }
            suspended++;
            scenes[name]();
            suspended--;
            WakePending();
        }

        /// <summary>
        /// One frame: input, clicks, pending Starts, Updates, coroutines, then scene switches.
        /// </summary>
        public static void Step()
        {
            Time.frameCount++;
            Input.up = Input.down;
            Input.down = new HashSet<KeyCode>(presses);
            presses.Clear();

            foreach(var point in clicks.ToArray())
            {
                SendClick(point);
            }
            clicks.Clear();

            foreach(var behaviour in behaviours.ToArray())
            {
                if(!behaviour.started && IsRunning(behaviour))
                {
                    behaviour.started = true;
                    var routine = Send(behaviour, "Start") as IEnumerator;
                    if(routine != null)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
            foreach(var behaviour in behaviours.ToArray())
            {
                if(behaviour.started && IsRunning(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }

            foreach(var coroutine in coroutines.ToArray())
            {
                if(!coroutine.done && coroutine.IsReady())
                {
                    Advance(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(b => b.destroyed);

            foreach(var operation in operations.ToArray())
            {
                operation.Advance();
            }
        }

        public static void Run(float seconds)
        {
            var frames = (int)Math.Round(seconds / Time.deltaTime);
            for(var i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>
        /// The key is down in the next frame and up in the one after.
        /// </summary>
        public static void Press(KeyCode key)
        {
            presses.Add(key);
        }

        public static void Hold(KeyCode key)
        {
            Input.held.Add(key);
        }

        public static void Release(KeyCode key)
        {
            Input.held.Remove(key);
        }

        /// <summary>
        /// In the next frame, sends OnMouseDown to the object whose active collider holds the point.
        /// </summary>
        public static void Click(Vector2 point)
        {
            clicks.Add(point);
        }

        #endregion

        static void SendClick(Vector2 point)
        {
            foreach(var gameObject in objects.ToArray())
            {
                var collider = gameObject.GetComponent<BoxCollider2D>();
                if(collider != null && collider.enabled && gameObject.activeInHierarchy && collider.bounds.Contains(point))
                {
                    foreach(var component in gameObject.components.ToArray())
                    {
                        if(component is MonoBehaviour behaviour && behaviour.enabled)
                        {
                            Send(behaviour, "OnMouseDown");
                        }
                    }
                    return;
                }
            }
        }

        static bool IsRunning(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        #region Messages

        internal static object Send(MonoBehaviour behaviour, string message)
        {
            var key = behaviour.GetType().FullName + "." + message;
            MethodInfo method;
            if(!messages.TryGetValue(key, out method))
            {
                for(var type = behaviour.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if(method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(behaviour, null);
            }
            catch(TargetInvocationException e)
            {
                // The behaviour's exception leaves Step and ends the rest of the frame, unlike
                // Unity, which logs an exception thrown by a message and goes on with the other
                // behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Awakes what was made while nothing is being built, once its object is active.
        /// </summary>
        internal static void WakePending()
        {
            if(suspended > 0)
            {
                return;
            }
            var pending = pendingWake.ToArray();
            pendingWake.Clear();
            foreach(var behaviour in pending)
            {
                if(!behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Enable(behaviour);
                }
            }
        }

        static void Enable(MonoBehaviour behaviour)
        {
            if(!behaviour.awoken)
            {
                if(suspended > 0)
                {
                    return;
                }
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if(behaviour.enabled)
            {
                Send(behaviour, "OnEnable");
            }
        }

        /// <summary>
        /// Sends OnEnable or OnDisable down the hierarchy; deactivation stops the coroutines.
        /// </summary>
        internal static void Activate(GameObject gameObject, bool active)
        {
            foreach(var component in gameObject.components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if(behaviour == null)
                {
                    continue;
                }
                if(active)
                {
                    Enable(behaviour);
                }
                else if(behaviour.awoken)
                {
                    if(behaviour.enabled)
                    {
                        Send(behaviour, "OnDisable");
                    }
                    StopCoroutines(behaviour);
                }
            }
            foreach(var child in gameObject.transform.children.ToArray())
            {
                if(child.gameObject.activeSelf)
                {
                    Activate(child.gameObject, active);
                }
            }
        }

        /// <summary>
        /// Sends no OnDestroy to any behaviour, unlike Unity, which calls OnDestroy on each
        /// behaviour that was awoken when its object is destroyed or its scene unloads.
        /// </summary>
        static void Destroy(GameObject gameObject)
        {
            if(gameObject.activeInHierarchy)
            {
                Activate(gameObject, false);
            }
            foreach(var child in gameObject.transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach(var component in gameObject.components)
            {
                component.destroyed = true;
            }
            gameObject.destroyed = true;
            objects.Remove(gameObject);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach(var coroutine in coroutines)
            {
                if(coroutine.owner == owner)
                {
                    coroutine.done = true;
                }
            }
        }

        static void Advance(Coroutine coroutine)
        {
            if(!coroutine.routine.MoveNext())
            {
                coroutine.done = true;
                return;
            }
            coroutine.Wait(coroutine.routine.Current);
        }

        #endregion
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        object waitingOn;
        int frame;
        float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Wait(object instruction)
        {
            waitingOn = instruction;
            frame = Time.frameCount;
            var seconds = instruction as WaitForSeconds;
            if(seconds != null)
            {
                until = Time.time + seconds.seconds;
            }
        }

        internal bool IsReady()
        {
            if(waitingOn is WaitForSeconds)
            {
                return Time.time >= until - 0.0001f;
            }
            if(waitingOn is Coroutine)
            {
                return ((Coroutine)waitingOn).done;
            }
            if(waitingOn is CustomYieldInstruction)
            {
                return !((CustomYieldInstruction)waitingOn).keepWaiting;
            }
            if(waitingOn is AsyncOperation)
            {
                return ((AsyncOperation)waitingOn).isDone;
            }
            return Time.frameCount > frame;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}
