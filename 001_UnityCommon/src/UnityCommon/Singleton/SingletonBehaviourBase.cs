using UnityEngine;

namespace UnityCommon.Singleton
{
    /// <summary>
    /// Non-generic base of every SingletonBehaviour, so all singletons can be found with one
    /// FindObjectsOfType call (ResetHelper does this).
    /// </summary>
    public class SingletonBehaviourBase : MonoBehaviour
    {
        /// <summary>
        /// Set before a deliberate destroy (a game reset) so the singleton may be created again
        /// afterwards. A singleton destroyed without it is taken as gone for good, as at shutdown,
        /// and Instance then returns null instead of building a stray new object.
        /// </summary>
        public bool willRecreate = false;
    }
}
