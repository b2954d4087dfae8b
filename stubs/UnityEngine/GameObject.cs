// Stand-in for UnityEngine.GameObject (Unity engine): a named object with a Transform, a list of
// components, an active flag and a place in the hierarchy. It holds only the components its
// description or the code gives it; on a blank placeholder (see Placeholder.cs) an added component
// gets blanks for its engine references.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformValue;
        internal bool activeSelfValue = true;
        // Awake/OnEnable have been sent for the current activation.
        internal bool liveActive;
        // A loaded asset (prefab): outside the scene, so no messages and not found by Find.
        internal bool asset;
        // 0 or more: a blank placeholder; the depth bounds how far its fields get placeholders.
        internal int placeholderDepth = -1;
        internal string sceneName;
        // The tag a described object is given (Camera.main is the camera tagged "MainCamera").
        internal string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objectName = name;
            sceneName = Engine.activeScene;
            transformValue = (Transform)Engine.NewInstance(typeof(Transform));
            transformValue.go = this;
            components.Add(transformValue);
            Engine.gameObjects.Add(this);
            Engine.RefreshActive(this);
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transformValue.parentTransform;
                return activeSelfValue && ((object)parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        internal bool IsAsset
        {
            get { return transformValue.root.gameObject.asset; }
        }

        internal bool IsPlaceholder
        {
            get { return placeholderDepth >= 0; }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            activeSelfValue = value;
            Engine.RefreshActive(this);
        }

        /// <summary>
        /// Names are compared whole, so a path such as "Parent/Child", which Unity resolves through
        /// the hierarchy, never matches here.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (go.liveActive && go.objectName == name)
                    return go;
            }
            return null;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (!CanAdd(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
                return ReplaceTransform(type);
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (required.m_Type0 != null && (object)FindComponent(required.m_Type0) == null)
                    AddComponent(required.m_Type0);
            }
            Component c = AttachComponent(type);
            if (IsPlaceholder)
                Placeholder.Fill(c, placeholderDepth);
            Engine.ComponentAdded(c);
            return c;
        }

        static bool CanAdd(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters;
        }

        internal Component AttachComponent(Type type)
        {
            Component c = (Component)Engine.NewInstance(type);
            c.go = this;
            components.Add(c);
            return c;
        }

        // A RectTransform (or other Transform kind) takes the place of the plain Transform.
        internal Transform ReplaceTransform(Type type)
        {
            Transform old = transformValue;
            if (type.IsInstanceOfType(old))
                return old;
            Transform t = (Transform)Engine.NewInstance(type);
            t.go = this;
            t.TakeOver(old);
            components[components.IndexOf(old)] = t;
            transformValue = t;
            old.destroyed = true;
            return t;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return FindComponent(type);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                    result.Add((T)(object)c);
            }
            return result.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                    result.Add(c);
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return FindInChildren(type, includeInactive);
        }

        Component FindInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                Component c = FindComponent(type);
                if ((object)c != null)
                    return c;
            }
            foreach (Transform child in transformValue.children)
            {
                Component c = child.gameObject.FindInChildren(type, includeInactive);
                if ((object)c != null)
                    return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                    result.Add((T)(object)c);
            }
            foreach (Transform child in transformValue.children)
                child.gameObject.CollectInChildren(result, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformValue; (object)t != null; t = t.parentTransform)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.FindComponent(typeof(T));
                if ((object)c != null)
                    return (T)(object)c;
            }
            return default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            Send(methodName, null, false, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Send(methodName, null, false, options);
        }

        public void SendMessage(string methodName, object value)
        {
            Send(methodName, value, true, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// Inactive objects still receive messages here, whereas Unity does not send messages to
        /// inactive objects.
        /// </summary>
        internal void Send(string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour))
                    continue;
                MethodInfo m = Engine.FindMessage(c.GetType(), methodName, hasValue);
                if (m == null)
                    continue;
                received = true;
                Engine.Call(m, c, m.GetParameters().Length == 1 ? new object[] { value } : null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
