// Stand-in for the Unity engine: Resources, read from the Resources folder beside the build output.
// A data table is Data/<Name>.json: {"class": "<ScriptableObject class>", ...its fields}. A prefab is a
// JSON file naming its root components, its named children and the array sizes the code reads:
// {"components": [...], "children": [{"name": ..., "components": [...], "active": false, "children": [...]}],
//  "arrays": {"Class.field": n}}. Sprites and audio clips are blank placeholders; a prefab with no file
// is a blank object, a table with no file is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void ClearCache() { cache.Clear(); }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached)) return cached;
            Object result = null;
            string file = Path.Combine(Folder, path + ".json");
            if (File.Exists(file))
            {
                JObject json = JObject.Parse(File.ReadAllText(file));
                result = json["class"] != null ? LoadTable(json) : LoadPrefab(json, Path.GetFileName(path));
            }
            else if (path.StartsWith("Prefabs/"))
            {
                result = LoadPrefab(new JObject(), Path.GetFileName(path));
            }
            if (result != null) cache[path] = result;
            return result;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Sprite)) return (T)(Object)Sprite.Blank(path);
            if (typeof(T) == typeof(AudioClip)) return (T)(Object)AudioClip.Blank(path);
            return Load(path) as T;
        }

        // The engine's and the game's classes derived from baseType.
        internal static Type FindType(string name, Type baseType)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != typeof(Object).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                Type t = assembly.GetTypes().FirstOrDefault(x => x.Name == name && !x.IsNested && baseType.IsAssignableFrom(x));
                if (t != null) return t;
            }
            throw new InvalidOperationException("Unknown class " + name);
        }

        static Object LoadTable(JObject json)
        {
            return (Object)json.ToObject(FindType((string)json["class"], typeof(ScriptableObject)));
        }

        static GameObject LoadPrefab(JObject json, string name)
        {
            Engine.buildingTemplate = true;
            try
            {
                GameObject root = BuildNode(json, name, null);
                if (json["arrays"] is JObject arrays)
                {
                    foreach (var pair in arrays) Engine.FillTemplateArray(root, pair.Key, (int)pair.Value);
                }
                return root;
            }
            finally
            {
                Engine.buildingTemplate = false;
            }
        }

        static GameObject BuildNode(JObject node, string name, Transform parent)
        {
            GameObject go = new GameObject((string)node["name"] ?? name);
            if (node["active"] != null) go.isActiveSelf = (bool)node["active"];
            if (parent != null) go.transform.SetParentRaw(parent);
            if (node["components"] is JArray components)
            {
                foreach (var c in components) go.AddComponent(FindType((string)c, typeof(Component)));
            }
            if (node["children"] is JArray children)
            {
                foreach (var child in children) BuildNode((JObject)child, null, go.transform);
            }
            return go;
        }
    }
}
