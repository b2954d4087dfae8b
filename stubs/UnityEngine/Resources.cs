// Stand-in for UnityEngine.Resources (Unity engine). A text file under Engine.ResourcesFolder
// (any extension, as the engine drops it from the asset path) loads as a TextAsset, or, asked for
// a ScriptableObject, as that asset with the file's JSON object as its serialized fields, or, asked
// for a prefab, as the prefab the file describes in the bundle form (AssetBundle); any other asset
// comes back as a blank placeholder (Placeholder.cs), the same one for the same path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            Object asset;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path);
                if (file != null)
                {
                    if (!loaded.TryGetValue("text:" + path, out asset) || asset == null)
                        loaded["text:" + path] = asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
                    return asset;
                }
                if (type == typeof(TextAsset))
                    return null;
            }
            bool prefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = prefab ? "prefab:" + path : type.FullName + ":" + path;
            if (!loaded.TryGetValue(key, out asset) || asset == null)
            {
                string file = FindFile(path);
                AssetBundle described = prefab && file != null ? new AssetBundle(path, File.ReadAllBytes(file)) : null;
                if (described != null && described.Contains(Path.GetFileName(path)))
                    asset = described.LoadAsset(Path.GetFileName(path), typeof(GameObject));
                else
                    asset = Placeholder.CreateAsset(prefab ? typeof(GameObject) : type, Path.GetFileName(path));
                if (asset is ScriptableObject && file != null)
                    Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), asset);
                loaded[key] = asset;
            }
            if (prefab && typeof(Component).IsAssignableFrom(type))
                return ((GameObject)asset).GetComponent(type);
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.done = true;
            return op;
        }

        static string FindFile(string path)
        {
            string folder = Engine.ResourcesFolder;
            if (string.IsNullOrEmpty(folder))
                return null;
            string full = Path.Combine(folder, path);
            if (File.Exists(full))
                return full;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            return files.Length > 0 ? files[0] : null;
        }

        internal static void Clear()
        {
            loaded.Clear();
        }
    }
}
