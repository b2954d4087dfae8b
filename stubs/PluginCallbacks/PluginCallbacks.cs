// Helper shared by the plugin stand-ins (it stands in for no package itself): native plugins
// answer the game on a later frame, through the engine's message loop; the stand-ins post their
// answers here and they run in the next frame's Update, in the order posted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StubSupport
{
    internal sealed class PluginCallbacks : MonoBehaviour
    {
        static PluginCallbacks instance;
        static readonly List<Action> queue = new List<Action>();

        internal static void Post(Action callback)
        {
            if (instance == null)
            {
                // Answers posted before the object was destroyed are dropped with it.
                queue.Clear();
                GameObject go = new GameObject("[PluginCallbacks]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PluginCallbacks>();
            }
            queue.Add(callback);
        }

        void Update()
        {
            Action[] batch = queue.ToArray();
            queue.Clear();
            foreach (Action callback in batch)
            {
                callback();
            }
        }
    }
}
