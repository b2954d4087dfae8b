// Stand-in for UnityEngine.MonoBehaviour (Unity engine): a script component. The engine finds its
// Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy methods by reflection (Engine.cs) and
// runs its coroutines (Coroutines.cs).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, routine, null);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, null, routine);
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }
    }
}
