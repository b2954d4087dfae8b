using UnityEngine;

namespace UnityCommon.Singleton
{
    /// <summary>
    /// One shared component of type T. Instance uses the registered object, else one found in the
    /// scene, else creates a GameObject named after T that survives scene loads. Once destroyed
    /// while the application quits (and not marked willRecreate), Instance returns null instead of
    /// building a stray new object.
    /// </summary>
    public class SingletonBehaviour<T> : SingletonBehaviourBase where T : MonoBehaviour
    {
        private static T instance_ = null;
        private static bool destroyed_ = false;

        public static T Instance
        {
            get
            {
                if (instance_ == null)
                {
                    if (destroyed_)
                    {
                        return null;
                    }
                    instance_ = FindObjectOfType<T>();
                    if (instance_ == null)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        instance_ = go.AddComponent<T>();
                        DontDestroyOnLoad(go);
                    }
                }
                return instance_;
            }
        }

        /// <summary>
        /// True when an instance is alive; unlike Instance it never creates one.
        /// </summary>
        public static bool Exists
        {
            get
            {
                if (instance_ == null && !destroyed_)
                {
                    instance_ = FindObjectOfType<T>();
                }
                return instance_ != null;
            }
        }

        protected virtual void Awake()
        {
            if (instance_ == null)
            {
                instance_ = this as T;
                destroyed_ = false;
            }
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(instance_, this))
            {
                instance_ = null;
                destroyed_ = applicationQuitting && !willRecreate;
            }
        }
    }
}
