using System;
using System.Collections.Generic;

using UnityEngine;

namespace UnityCommon.Util
{
    /// <summary>
    /// This is just a MonoBehaviour that we can use to forward the update calls. This is helpful for non-monobehaviour objects that rely on update logic, since
    /// they won't get a normal update call.
    /// </summary>
    public class StaticUpdater : MonoBehaviour
    {
        public delegate void StaticUpdate();

        /// <summary>
        /// Each entry pairs a name with its callback; only the callback is invoked or compared, the
        /// name is carried along unused.
        /// </summary>
        private List<std.pair<string, StaticUpdate>> updaters_ = new List<std.pair<string, StaticUpdate>>();
        static private StaticUpdater instance_ = null;

        static private StaticUpdater Instance
        {
            get
            {
                // The instance is created lazily and only while playing, so editor-time calls get
                // null and Add/Remove silently do nothing.
                if (instance_ == null && Application.isPlaying)
                {
                    try
                    {
                        // cleanup any old updaters
                        Cleanup();

                        // Any leftover StaticUpdater objects are destroyed first so only the new
                        // one forwards updates.
                        var go = new GameObject("StaticUpdater");
                        instance_ = (StaticUpdater)go.AddComponent<StaticUpdater>();
                        // Kept across scene loads so registered updaters keep ticking after a
                        // level change.
                        GameObject.DontDestroyOnLoad(go);
                    }
                    catch (Exception) { /* don't do anything */ }
                }
                return instance_;
            }
        }

        /// <summary>
        /// Destroys every StaticUpdater in the scene, including the current instance, which then
        /// compares equal to null and gets recreated on next access.
        /// </summary>
        static private void Cleanup()
        {
            // cleanup any old updaters
            var updaters = FindObjectsOfType(typeof(StaticUpdater));
            foreach (StaticUpdater updater in updaters)
            {
                if (updater != null)
                    GameObject.Destroy(updater.gameObject);
            }
        }  

		void OnApplicationQuit()
		{
			Cleanup();
		}

        // Update is called once per frame
        void Update()
        {
            // Indexed loop reads Count each pass, so a callback that adds an updater has it run in
            // the same frame.
            for (var i = 0; i < updaters_.Count; ++i)
                updaters_[i].second();
        }

        static public void Add(string name, StaticUpdate su)
        {
            // in case this is destroyed, just pop these in later when possible.
            if (Instance != null)
                Instance.updaters_.Add(new std.pair<string, StaticUpdate>(name, su));
        }

        static public void Remove(StaticUpdate su)
        {
            // in case this is destroyed, we don't want to make a new instance just to cleanup removal of updaters.
            if (Instance != null)
            {
                // Removes only the first entry whose delegate equals su; a callback added twice
                // needs two Remove calls.
                for (var i = 0; i < Instance.updaters_.Count; ++i)
                {
                    if (Instance.updaters_[i].second == su)
                    {
                        Instance.updaters_.RemoveAt(i);
                        return;
                    }
                }
            }
        }
    }
}
