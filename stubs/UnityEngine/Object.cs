// Stand-in for the Unity engine's object model: objects, game objects, components, behaviours and their attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// No == or bool operator is defined, so a destroyed object still compares unequal to null,
    /// unlike Unity, where a destroyed object equals null.
    /// </summary>
    public class Object
    {
        static int lastInstanceId;

        readonly int instanceId = ++lastInstanceId;
        internal bool destroyed;

        /// <summary>
        /// A public field, so that settings files can name their objects (sprites, clips).
        /// </summary>
        public string name;

        public int GetInstanceID()
        {
            return instanceId;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target as GameObject ?? ((Component)target).gameObject;
            gameObject.keepOnLoad = true;
        }

        /// <summary>
        /// Copies the original's components and serialized value fields onto a new object.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Children are not cloned, and reference-type fields such as lists, arrays and object
            // links are left as the new component makes them, unlike Unity, which clones the whole
            // hierarchy with its serialized references.
            Engine.suspended++;
            // The copy keeps the original's name, unlike Unity, which adds "(Clone)" to it.
            var copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            foreach(var component in original.components)
            {
                if(component is Transform)
                {
                    continue;
                }
                var clone = copy.AddComponent(component.GetType());
                foreach(var field in JsonUtility.SerializedFields(component.GetType()))
                {
                    if(field.FieldType.IsValueType || field.FieldType == typeof(string))
                    {
                        field.SetValue(clone, field.GetValue(component));
                    }
                }
            }
            copy.transform.localScale = original.transform.localScale;
            copy.transform.SetParent(parent, false);
            Engine.suspended--;
            Engine.WakePending();
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isTemplate = Engine.makingTemplates;
        internal bool keepOnLoad;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every object gets a RectTransform, where Unity gives a plain Transform to objects
            // not made for UI.
            transform = new RectTransform();
            transform.gameObject = this;
            transform.name = name;
            components.Add(transform);
            if(!isTemplate)
            {
                Engine.objects.Add(this);
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach(RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if(GetComponent(require.type) == null)
                {
                    AddComponent(require.type);
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            var behaviour = component as MonoBehaviour;
            if(behaviour != null && !isTemplate)
            {
                Engine.behaviours.Add(behaviour);
                Engine.pendingWake.Add(behaviour);
                Engine.WakePending();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach(var component in components)
            {
                if(component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        public void SetActive(bool value)
        {
            if(activeSelf == value)
            {
                return;
            }
            var wasActive = activeInHierarchy;
            activeSelf = value;
            if(activeInHierarchy != wasActive)
            {
                Engine.Activate(this, !wasActive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so changing it sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property, which does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The limits are dropped, unlike Unity, whose RangeAttribute keeps them in min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }
}
