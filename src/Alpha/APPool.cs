/*
 * Keeps pooled objects in one stack per object name. GetItem pops a free object or loads and
 * instantiates the Resources prefab of that name, parents it and activates it. Abandon deactivates
 * an object, moves it under a root that survives scene loads, and pushes it onto the stack for its
 * current name. WarmUp fills the pool ahead of use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// One free list per prefab name. Free items wait inactive under one root kept across scenes,
    /// so items warmed in the Loading scene serve the Play scene.
    /// </summary>
    public static class APPool
    {
        static readonly Dictionary<string, Stack<GameObject>> items = new Dictionary<string, Stack<GameObject>>();
        static Transform root;

        static Transform Root
        {
            get
            {
                if(root == null)
                {
                    var gameObject = new GameObject("APPool");
                    // Kept across scene loads, so objects parked here outlive the scene that
                    // created them.
                    Object.DontDestroyOnLoad(gameObject);
                    root = gameObject.transform;
                }
                return root;
            }
        }

        static Stack<GameObject> Items(string name)
        {
            Stack<GameObject> list;
            if(!items.TryGetValue(name, out list))
            {
                items[name] = list = new Stack<GameObject>();
            }
            return list;
        }

        public static T GetItem<T>(string name, Transform parent = null)
        {
            var list = Items(name);
            // A new object is made only when the stack for that name is empty.
            var item = list.Count > 0 ? list.Pop() : Object.Instantiate(Resources.Load<GameObject>(name), null);
            item.transform.SetParent(parent, false);
            item.SetActive(true);
            // This returns null when the object has no component of type T.
            return item.GetComponent<T>();
        }

        public static void Abandon(Component item)
        {
            item.gameObject.SetActive(false);
            item.transform.SetParent(Root, false);
            // The stack is chosen by the object's current name, not by the name it was requested
            // under.
            Items(item.gameObject.name).Push(item.gameObject);
        }

        public static void WarmUp(string name, int count)
        {
            for(var i = 0; i < count; i++)
            {
                // Each pass gets an item and hands it straight back, inactive, under the root.
                Abandon(GetItem<Transform>(name));
            }
        }
    }
}
