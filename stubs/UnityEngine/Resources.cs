// Stand-in for Unity's Resources, TextAsset, JsonUtility and PlayerPrefs, over files beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object
    {
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        /// <summary>
        /// Reads Resources/&lt;path&gt;.*: a prefab for GameObject, a settings object for a
        /// ScriptableObject, a clip for AudioClip, else the file's text. A missing file gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if(file == null)
            {
                return null;
            }
            if(typeof(T) == typeof(GameObject))
            {
                return LoadPrefab(path, file) as T;
            }
            if(typeof(T) == typeof(AudioClip))
            {
                return new AudioClip { name = Path.GetFileName(path) } as T;
            }
            if(typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                var settings = (T)Activator.CreateInstance(typeof(T));
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), settings);
                return settings;
            }
            // A Sprite, or any other type not handled above, gets null here because a TextAsset
            // does not cast to it, where Unity returns the asset of the asked type.
            return new TextAsset { name = path, text = File.ReadAllText(file) } as T;
        }

        /// <summary>
        /// A prefab file is a JSON array of components in order, each {"type": "Name", ...fields}.
        /// </summary>
        static GameObject LoadPrefab(string path, string file)
        {
            GameObject prefab;
            if(prefabs.TryGetValue(path, out prefab))
            {
                return prefab;
            }
            Engine.makingTemplates = true;
            prefab = new GameObject(Path.GetFileName(path));
            foreach(JObject entry in JArray.Parse(File.ReadAllText(file)))
            {
                var typeName = (string)entry["type"];
                var type = ComponentAssemblies().SelectMany(a => a.GetTypes()).First(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
                JsonUtility.FromJsonOverwrite(entry.ToString(), prefab.AddComponent(type));
            }
            Engine.makingTemplates = false;
            prefabs[path] = prefab;
            return prefab;
        }

        static IEnumerable<Assembly> ComponentAssemblies()
        {
            var engine = typeof(Component).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a == engine || a.GetReferencedAssemblies().Any(n => n.Name == engine.GetName().Name));
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        /// <summary>
        /// Fills the public and [SerializeField] fields that the JSON names.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for(; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach(var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public fields marked NonSerialized are still included, unlike Unity, which
                    // leaves them out.
                    if(field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                // Forcing Writable lets readonly fields be filled from JSON, which Unity's
                // JsonUtility never does.
                property.Writable = true;
                return property;
            }
        }
    }

    /// <summary>
    /// Kept in memory, loaded from and saved to PlayerPrefs.json in the persistent data path.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if(values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Values.TryGetValue(key, out value) && !(value is string) ? Convert.ToInt32(value) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object value;
            return Values.TryGetValue(key, out value) && !(value is string) ? Convert.ToSingle(value) : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = value; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}
