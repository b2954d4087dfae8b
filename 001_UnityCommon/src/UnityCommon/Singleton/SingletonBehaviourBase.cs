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
        /// Set once the application starts quitting; singletons destroyed from then on are not
        /// created again.
        /// </summary>
        protected static bool applicationQuitting = false;

        /// <summary>
        /// Set before a deliberate destroy (a game reset) so the singleton may be created again
        /// afterwards even while quitting.
        /// </summary>
        public bool willRecreate = false;

        protected virtual void OnApplicationQuit()
        {
            applicationQuitting = true;
        }
    }
}
