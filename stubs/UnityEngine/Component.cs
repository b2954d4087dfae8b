// Stand-in for UnityEngine.Component (Unity engine): something attached to a GameObject; the
// component lookups go to its GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return (object)go != null ? go.transform : null; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return go.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return go.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        /// <summary>
        /// Only objects active in the hierarchy contribute, as in Unity's default, but this stub
        /// has no overload that takes includeInactive.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();
            for (Transform t = transform; (object)t != null; t = t.parentTransform)
            {
                if (t.gameObject.activeInHierarchy)
                    result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName)
        {
            go.Send(methodName, null, false, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            go.Send(methodName, null, false, options);
        }

        public void SendMessage(string methodName, object value)
        {
            go.Send(methodName, value, true, SendMessageOptions.RequireReceiver);
        }
    }
}
