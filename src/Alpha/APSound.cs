/*
 * Plays clips loaded from Resources under Sound/. Loads are cached by name, and one AudioSource
 * kept across scenes is created on the first Play. PreloadClip fills the cache ahead of time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Clips from Resources/Sound, cached, played through one source kept across scenes.
    /// </summary>
    public static class APSound
    {
        static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        static AudioSource source;

        public static void Play(string name)
        {
            // The source is created lazily and survives scene loads, so sounds started before a
            // scene change keep playing.
            if(source == null)
            {
                var gameObject = new GameObject("APSound");
                Object.DontDestroyOnLoad(gameObject);
                source = gameObject.AddComponent<AudioSource>();
            }
            var clip = GetClip(name);
            if(clip != null)
            {
                source.PlayOneShot(clip);
            }
        }

        public static void PreloadClip(params string[] names)
        {
            foreach(var name in names)
            {
                GetClip(name);
            }
        }

        static AudioClip GetClip(string name)
        {
            AudioClip clip;
            if(!clips.TryGetValue(name, out clip))
            {
                // A missing clip is cached as null too, so it is not looked up again and Play
                // skips it.
                clips[name] = clip = Resources.Load<AudioClip>("Sound/" + name);
            }
            return clip;
        }
    }
}
