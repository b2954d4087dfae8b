// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object outside the scene; it
// gets Awake and OnEnable when created, OnDisable and OnDestroy when destroyed.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool awoken;

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Engine.NewInstance(type);
            so.objectName = "";
            Engine.AwakeScriptable(so);
            return so;
        }
    }
}
