// Stand-in for UnityEngine.Object (Unity engine): base of every engine object. A destroyed object
// compares equal to null as in the engine; Instantiate clones objects with their children and
// components; Destroy waits for the end of the frame, DestroyImmediate acts now.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int lastInstanceId;
        internal int instanceId;
        internal bool destroyed;
        // Being destroyed: OnDisable/OnDestroy are running; still not equal to null.
        internal bool dying;
        internal string objectName;

        public Object()
        {
            instanceId = ++lastInstanceId;
        }

        public string name
        {
            get
            {
                Component c = this as Component;
                return c != null && (object)c.gameObject != null ? c.gameObject.objectName : objectName;
            }
            set
            {
                Component c = this as Component;
                if (c != null && (object)c.gameObject != null)
                    c.gameObject.objectName = value;
                else
                    objectName = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return Same(this, (Object)other);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool Same(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
                return true;
            if (aNull)
                return b.destroyed;
            if (bNull)
                return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return !Same(o, null); }

        public static Object Instantiate(Object original)
        {
            return Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            T copy = (T)Clone(original);
            Transform source = (original as GameObject ?? ((Component)(Object)original).gameObject).transform;
            Transform placed = (copy as GameObject ?? ((Component)(Object)copy).gameObject).transform;
            placed.SetParent(parent, instantiateInWorldSpace);
            if (!instantiateInWorldSpace)
            {
                placed.localPosition = source.localPosition;
                placed.localRotation = source.localRotation;
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Engine.DestroyLater(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
                go = ((Component)target).gameObject;
            if ((object)go != null)
                go.transform.root.gameObject.sceneName = Engine.DontDestroyOnLoadScene;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = Engine.FindObjects(type, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = Engine.FindObjects(typeof(T), false);
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = (T)found[i];
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Engine.FindObjects(type, false).ToArray();
        }

        // ---- cloning ----

        internal static Object NewUninitialized(Type type)
        {
            Object o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            o.instanceId = ++lastInstanceId;
            return o;
        }

        static Object Clone(Object original)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject go = original as GameObject;
            Component component = original as Component;
            if ((object)component != null)
                go = component.gameObject;

            if ((object)go != null)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                GameObject copy = CloneTree(go, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component)
                        CopyFields(pair.Key, pair.Value, map);
                }
                copy.transform.localPosition = go.transform.position;
                copy.transform.localRotation = go.transform.rotation;
                copy.activeSelfValue = go.activeSelf;
                // An instance of a prefab holds the prefab's whole content: its blank placeholders
                // count their depth from the instance again.
                if (go.IsPlaceholder)
                    RebaseDepth(copy, go.placeholderDepth);
                Engine.RefreshActive(copy);
                return (object)component != null ? map[component] : copy;
            }

            ScriptableObject so = original as ScriptableObject;
            if ((object)so != null)
            {
                ScriptableObject soCopy = (ScriptableObject)Engine.NewInstance(so.GetType());
                soCopy.objectName = so.objectName + "(Clone)";
                CopyFields(so, soCopy, null);
                Engine.AwakeScriptable(soCopy);
                return soCopy;
            }

            Object plain = (Object)original.MemberwiseClone();
            plain.instanceId = ++lastInstanceId;
            plain.objectName = original.objectName + "(Clone)";
            return plain;
        }

        static void RebaseDepth(GameObject go, int by)
        {
            if (go.placeholderDepth >= 0)
                go.placeholderDepth = Math.Max(0, go.placeholderDepth - by);
            foreach (Transform child in go.transform.children)
                RebaseDepth(child.gameObject, by);
        }

        // Builds the copy inactive (no messages yet); the caller fills the fields and activates it.
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.objectName + "(Clone)");
            copy.activeSelfValue = false;
            copy.placeholderDepth = source.placeholderDepth;
            Engine.RefreshActive(copy);
            CloneInto(source, copy, map);
            return copy;
        }

        static void CloneInto(GameObject source, GameObject copy, Dictionary<Object, Object> map)
        {
            copy.layer = source.layer;
            copy.tagValue = source.tagValue;
            copy.placeholderDepth = source.placeholderDepth;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed)
                    continue;
                Component cc = c is Transform ? copy.ReplaceTransform(c.GetType()) : copy.AttachComponent(c.GetType());
                map[c] = cc;
                Behaviour b = c as Behaviour;
                if (b != null)
                    ((Behaviour)cc).enabledValue = b.enabledValue;
            }
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            foreach (Transform child in st.children.ToArray())
            {
                GameObject childCopy = new GameObject(child.gameObject.objectName);
                childCopy.activeSelfValue = child.gameObject.activeSelf;
                childCopy.transform.SetParent(ct, false);
                CloneInto(child.gameObject, childCopy, map);
            }
        }

        // ---- serialized fields, shared by Instantiate and the placeholders ----

        static readonly Dictionary<Type, List<FieldInfo>> copiedFields = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new Dictionary<Type, List<FieldInfo>>();

        internal static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);
        }

        // Fields the engine serializes: public or [SerializeField], not static, not [NonSerialized].
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (serializedFields.TryGetValue(type, out list))
                return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized)
                        continue;
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                        list.Add(f);
                }
            }
            serializedFields[type] = list;
            return list;
        }

        // What the engine's serializer gives a new MonoBehaviour or ScriptableObject of the project:
        // null serialized strings become "", lists and arrays empty, and objects of [Serializable]
        // classes are made (their own fields likewise, down to MaxInitDepth levels). Engine object
        // references stay null.
        const int MaxInitDepth = 7;

        internal static void InitSerializedFields(object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null)
                    continue;
                Type t = f.FieldType;
                if (t == typeof(string))
                    f.SetValue(target, "");
                else if (t.IsArray)
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(target, Activator.CreateInstance(t));
                else if (depth < MaxInitDepth && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object value = Activator.CreateInstance(t, true);
                    InitSerializedFields(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Any value type passes here, and a list or one-dimensional array passes whenever its
        /// element type does. Unity serializes a custom struct only when it is marked
        /// [Serializable], and it does not serialize nested containers such as
        /// List&lt;List&lt;int&gt;&gt; or int[][]. So this stub keeps and copies fields that
        /// Unity's serializer leaves out.
        /// </summary>
        static bool IsSerializable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        // The engine's own (stand-in) components keep their state in fields of any kind, so all
        // of theirs are copied; the project's classes copy their serialized fields only.
        static List<FieldInfo> FieldsToCopy(Type type)
        {
            List<FieldInfo> list;
            if (copiedFields.TryGetValue(type, out list))
                return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly)
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        list.Add(f);
                }
            }
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (!list.Contains(f))
                    list.Add(f);
            }
            copiedFields[type] = list;
            return list;
        }

        static void CopyFields(object source, object copy, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in FieldsToCopy(source.GetType()))
                f.SetValue(copy, CopyValue(f.GetValue(source), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (depth > 8)
                return value;
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                    return value;
                Array a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    a.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return a;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in source)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // A nested [Serializable] object is rebuilt without running its constructor, and every
            // instance field is copied, including [NonSerialized] and readonly ones. Unity's
            // Instantiate carries over only serialized data, so in Unity such fields of the clone
            // start from the class's own initial values instead of the original's.
            if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly)
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}
