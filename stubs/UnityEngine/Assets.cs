// Stand-in for the Unity engine API: asset types (textures, sprites, text, audio clips, shaders,
// materials, meshes, asset bundles). Assets the project does not hold arrive blank.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public float mipMapBias { get; set; }
        public Vector2 texelSize { get { return new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f); } }
    }

    // Holds its pixels in memory; LoadImage reads the size from the PNG/JPEG header.
    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color32[] pixels;

        // A blank texture asset.
        private Texture2D() : this(0, 0) { }

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "whiteTexture" };
                    for (int i = 0; i < white.pixels.Length; i++)
                        white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[Math.Max(0, w * h)];
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        // Copies pixels from the active render target, as a camera drew them; nothing draws on the
        // screen, so with no active target they read as clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    if (destX + x < width && destY + y < height)
                        pixels[(destY + y) * width + destX + x] = target != null && target.drawn != null ? target.drawn((int)source.x + x, (int)source.y + y) : new Color32();
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (data == null || !ReadImageSize(data, out w, out h))
                return false;
            Resize(w, h);
            return true;
        }

        private static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            // JPEG: walk the segments up to a start-of-frame marker.
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    // A render target. A camera that renders into it leaves what it drew (Camera.Render), the
    // colour of a pixel worked out as the pixel is read.
    public class RenderTexture : Texture
    {
        internal Func<int, int, Color32> drawn;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public Vector2 pivot { get; private set; }
        public bool packed { get { return false; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : string.Empty };
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? string.Empty); }
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // Every shader name resolves to one shared blank shader of that name.
        public static Shader Find(string name)
        {
            Shader s;
            if (!shaders.TryGetValue(name, out s))
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        // A blank material asset.
        private Material() : this((Shader)null) { }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties)
                properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { object v; return properties.TryGetValue("_Color", out v) && v is Color ? (Color)v : Color.white; } set { SetColor("_Color", value); } }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { object v; return properties.TryGetValue(name, out v) ? v as Texture : null; }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { object v; return properties.TryGetValue(name, out v) ? (Color)v : Color.clear; }

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.properties.Clear();
            foreach (KeyValuePair<string, object> p in properties)
                other.properties[p.Key] = p.Value;
        }
    }

    public sealed class Mesh : Object
    {
        private readonly Dictionary<int, int[]> subMeshes = new Dictionary<int, int[]>();

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int subMeshCount { get; set; } = 1;
        public Bounds bounds { get; set; }

        public int[] triangles
        {
            get { int[] t; return subMeshes.TryGetValue(0, out t) ? t : new int[0]; }
            set { subMeshes[0] = value ?? new int[0]; }
        }

        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = triangles ?? new int[0]; }
        public void MarkDynamic() { }
        public void Optimize() { }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
                b.Encapsulate(v);
            bounds = b;
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly uint u0, u1, u2, u3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3; }

        public bool Equals(Hash128 o) { return u0 == o.u0 && u1 == o.u1 && u2 == o.u2 && u3 == o.u3; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return (int)(u0 ^ u1 ^ u2 ^ u3); }
        public override string ToString() { return string.Format("{0:x8}{1:x8}{2:x8}{3:x8}", u0, u1, u2, u3); }
    }

    // The download cache: nothing is ever cached here, every bundle is fetched.
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
    }

    // A bundle file, as the stand-in engine reads it: a JSON object from asset name to the
    // serialized fields of that asset. A prefab (GameObject) is described: it holds just the
    // components listed (fields given under the component's type name), "children" maps each child
    // object's name to its content in the same form, "tag" sets the object's tag, "layer" its layer (by
    // name; a child without one takes its parent's) and "active" its active flag; it holds no component it is not given, and a field that refers to an engine or
    // package asset or widget (a sprite, a sound, a label) that it does not name gets a blank one
    // (Placeholder.FillDescribed: fields given as objects fill it), while a field of the project's
    // own types stays unset. A layer mask (a camera's cullingMask) may be given as a list of layer
    // names. Private [SerializeField] fields are given as public ones are; a name
    // for another asset that this bundle does not hold loads it from Resources (a text file). A string
    // given for an object reference names: a ScriptableObject, the live one of the field's type with
    // that name; else an object in the prefab by its path from the component's object or else from
    // the prefab's root ("." the root); else another asset of this bundle (loaded once). A name the bundle does not hold goes to
    // Resources (a ScriptableObject there is made blank, with the values its file gives). A TextAsset
    // described as {"file": NAME} holds the bytes of the file NAME beside the bundle file; an asset
    // asked for by a base type names its own type as "script", as the engine keeps an asset's script.
    public class AssetBundle : Object
    {
        private readonly Newtonsoft.Json.Linq.JObject assets;
        private readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();
        private readonly string folder;

        internal AssetBundle(string name, byte[] data, string folder = null)
        {
            this.name = name;
            this.folder = folder;
            string json = data == null ? "" : System.Text.Encoding.UTF8.GetString(data).Trim();
            assets = json.StartsWith("{") ? Newtonsoft.Json.Linq.JObject.Parse(json) : new Newtonsoft.Json.Linq.JObject();
        }

        public string[] GetAllAssetNames()
        {
            List<string> names = new List<string>();
            foreach (var asset in assets)
                names.Add(asset.Key);
            return names.ToArray();
        }
        public bool Contains(string name) { return assets[name] != null; }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type)
        {
            if (assets[name] == null)
                return Resources.Load(name, type);
            bool prefab = type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type);
            string key = (prefab ? "prefab" : type.FullName) + ":" + name;
            Object asset;
            if (loadedAssets.TryGetValue(key, out asset) && asset != null)
                return prefab && typeof(Component).IsAssignableFrom(type) ? ((GameObject)asset).GetComponent(type) : asset;
            Newtonsoft.Json.Linq.JObject description = (Newtonsoft.Json.Linq.JObject)assets[name];
            if (prefab)
            {
                GameObject go = new GameObject(name);
                go.asset = true;
                Engine.RefreshActive(go);
                loadedAssets[key] = go;
                List<KeyValuePair<Component, Newtonsoft.Json.Linq.JObject>> fields = new List<KeyValuePair<Component, Newtonsoft.Json.Linq.JObject>>();
                Build(go, description, fields);
                foreach (KeyValuePair<Component, Newtonsoft.Json.Linq.JObject> pair in fields)
                {
                    SetFields(pair.Key, pair.Value, go);
                    Placeholder.FillDescribed(pair.Key, 0);
                }
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
            }
            if (description["script"] != null)
                type = ComponentType((string)description["script"], type);
            string file = type == typeof(TextAsset) && folder != null ? (string)description["file"] : null;
            asset = file != null ? new TextAsset(System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder, file))) { name = name } : Placeholder.CreateAsset(type, name);
            loadedAssets[key] = asset;
            if (asset != null && file == null)
                SetFields(asset, description, null);
            return asset;
        }

        // Makes the described objects and components first, so that fields can refer to any of them.
        // A child described without a layer stands in its parent's.
        static void Build(GameObject go, Newtonsoft.Json.Linq.JObject description, List<KeyValuePair<Component, Newtonsoft.Json.Linq.JObject>> fields)
        {
            if (description["layer"] != null)
                go.layer = LayerMask.NameToLayer((string)description["layer"]);
            foreach (var entry in description)
            {
                if (entry.Key == "tag")
                    go.tagValue = (string)entry.Value;
                else if (entry.Key == "layer")
                    continue;
                else if (entry.Key == "active")
                    go.activeSelfValue = (bool)entry.Value;
                else if (entry.Key == "children")
                {
                    foreach (var child in (Newtonsoft.Json.Linq.JObject)entry.Value)
                    {
                        GameObject childObject = new GameObject(child.Key);
                        childObject.transform.SetParent(go.transform, false);
                        childObject.layer = go.layer;
                        Build(childObject, (Newtonsoft.Json.Linq.JObject)child.Value, fields);
                    }
                }
                else
                {
                    Type type = ComponentType(entry.Key);
                    Component c = go.GetComponent(type) ?? go.AddComponent(type);
                    fields.Add(new KeyValuePair<Component, Newtonsoft.Json.Linq.JObject>(c, (Newtonsoft.Json.Linq.JObject)entry.Value));
                }
            }
        }

        void SetFields(object target, Newtonsoft.Json.Linq.JObject fields, GameObject root)
        {
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.Converters.Add(new ReferenceConverter(this, root, target as Component));
            settings.Converters.Add(new LayerNamesConverter());
            settings.ContractResolver = SerializedFieldsResolver.Instance;
            Newtonsoft.Json.JsonConvert.PopulateObject(fields.ToString(), target, settings);
        }

        // Private [SerializeField] fields are given as the public ones are.
        class SerializedFieldsResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            internal static readonly SerializedFieldsResolver Instance = new SerializedFieldsResolver();

            protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                IList<Newtonsoft.Json.Serialization.JsonProperty> properties = base.CreateProperties(type, memberSerialization);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsDefined(typeof(SerializeField), true) || HasProperty(properties, f.Name))
                            continue;
                        Newtonsoft.Json.Serialization.JsonProperty property = CreateProperty(f, memberSerialization);
                        property.Readable = property.Writable = true;
                        properties.Add(property);
                    }
                }
                return properties;
            }

            static bool HasProperty(IList<Newtonsoft.Json.Serialization.JsonProperty> properties, string name)
            {
                foreach (Newtonsoft.Json.Serialization.JsonProperty p in properties)
                    if (p.PropertyName == name)
                        return true;
                return false;
            }
        }

        // Reads a mask given as layer names (see above); a number as it is.
        class LayerNamesConverter : Newtonsoft.Json.JsonConverter
        {
            public override bool CanConvert(Type objectType) { return objectType == typeof(int); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) { throw new NotSupportedException(); }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartArray)
                    return Convert.ToInt32(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
                int mask = 0;
                foreach (Newtonsoft.Json.Linq.JToken name in Newtonsoft.Json.Linq.JArray.Load(reader))
                    mask |= 1 << LayerMask.NameToLayer((string)name);
                return mask;
            }
        }

        // Reads object references as the bundle gives them (see above); an object given for a
        // reference fills the object the field already holds.
        class ReferenceConverter : Newtonsoft.Json.JsonConverter
        {
            readonly AssetBundle bundle;
            readonly GameObject root;
            readonly Component owner;

            public ReferenceConverter(AssetBundle bundle, GameObject root, Component owner)
            {
                this.bundle = bundle;
                this.root = root;
                this.owner = owner;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override bool CanWrite { get { return false; } }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
                    return null;
                if (reader.TokenType == Newtonsoft.Json.JsonToken.StartObject)
                {
                    if (existingValue == null)
                        existingValue = Placeholder.Blank(owner, objectType, reader.Path, 0);
                    if (existingValue == null)
                        throw new Newtonsoft.Json.JsonSerializationException("Bundle " + bundle.name + " gives fields for an unset " + objectType.Name);
                    serializer.Populate(reader, existingValue);
                    return existingValue;
                }
                string name = (string)reader.Value;
                Object found = Resolve(name, objectType);
                if ((object)found == null)
                    Debug.LogError("Bundle " + bundle.name + " refers to " + objectType.Name + " '" + name + "', which it does not hold");
                return found;
            }

            Object Resolve(string name, Type type)
            {
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                    return Engine.FindScriptable(type, name) ?? bundle.LoadAsset(name, type);
                Transform t = (object)owner == null || name == "." ? null : FindPath(owner.transform, name);
                if ((object)t == null && (object)root != null)
                    t = FindPath(root.transform, name);
                if ((object)t != null)
                    return type == typeof(GameObject) ? t.gameObject : t.gameObject.GetComponent(type);
                if (bundle.Contains(name) || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                    return bundle.LoadAsset(name, type);
                return null;
            }

            static Transform FindPath(Transform t, string path)
            {
                if (path == ".")
                    return t;
                foreach (string part in path.Split('/'))
                {
                    Transform next = null;
                    for (int i = 0; i < t.childCount && (object)next == null; i++)
                        if (t.GetChild(i).gameObject.objectName == part)
                            next = t.GetChild(i);
                    if ((object)next == null)
                        return null;
                    t = next;
                }
                return t;
            }
        }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        // A type (a component's, or baseType's) by its full name; the engine's own types may drop "UnityEngine.".
        static Type ComponentType(string name, Type baseType = null)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
                if (t != null && (baseType ?? typeof(Component)).IsAssignableFrom(t))
                    return t;
            }
            throw new ArgumentException("No component type " + name);
        }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(null); }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; done = true; }

        public Object asset { get; private set; }
    }

    // The manifest of a bundle the stand-in engine cannot read: it lists no bundles.
    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() { return new string[0]; }
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return new Hash128(); }
    }
}
