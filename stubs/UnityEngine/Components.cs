// Stand-in for Unity's renderers, collider, sound and particles: they keep their state and draw or play nothing.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask,
        VisibleOutsideMask,
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Vector2 size;
        public Color color = Color.white;
        public SpriteMaskInteraction maskInteraction;
    }

    public class MeshRenderer : Renderer
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text;
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size;

        public Bounds bounds
        {
            // Centred on the transform with no offset, and rotation is ignored; Unity's bounds
            // follow the collider's offset and rotated shape.
            get { return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale)); }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("sound: " + clip.name);
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    /// <summary>
    /// Plays when enabled: a burst of twelve particles whose lifetimes end one by one within 1.5 s.
    /// </summary>
    public class ParticleSystem : MonoBehaviour
    {
        const int burst = 12;
        const float lifetimeStep = 0.125f;

        float startTime = -100f;

        public int particleCount
        {
            // Falls by one each 0.125 s, so 0.3 s after Play gives 12 - 2 = 10; Unity counts
            // particles actually alive.
            get { return Math.Max(0, Math.Min(burst, burst - (int)((Time.time - startTime) / lifetimeStep))); }
        }

        void OnEnable()
        {
            Play();
        }

        public void Play()
        {
            startTime = Time.time;
        }

        public bool IsAlive()
        {
            return particleCount > 0;
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action listeners;

        public void AddListener(Action call)
        {
            listeners += call;
        }

        public void Invoke()
        {
            if(listeners != null)
            {
                listeners();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Image : Graphic
    {
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public readonly Events.UnityEvent onClick = new Events.UnityEvent();
    }

    public class ScrollRect : Behaviour
    {
    }
}
