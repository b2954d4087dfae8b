using System.Collections.Generic;
using UnityEngine;
using UnityCommon.Singleton;

/// <summary>
/// Sends each Android back press to the most recently registered handler that can take it.
/// </summary>
public class AndroidInputRouter : SingletonBehaviour<AndroidInputRouter>
{
    private List<IAndroidBackHandleable> handlers = new List<IAndroidBackHandleable>();

    /// <summary>
    /// Registering again moves the handler to the front.
    /// </summary>
    public void Register(IAndroidBackHandleable handler)
    {
        if (handler == null)
        {
            return;
        }

        handlers.Remove(handler);
        handlers.Add(handler);
    }

    public void Unregister(IAndroidBackHandleable handler)
    {
        handlers.Remove(handler);
    }

    private void Update()
    {
        // The back button arrives as the Escape key.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackPressed();
        }
    }

    private void BackPressed()
    {
        for (int i = handlers.Count - 1; i >= 0; i--)
        {
            IAndroidBackHandleable handler = handlers[i];

            // Handlers on destroyed objects drop out.
            if (handler == null || (handler is Object && (Object)handler == null))
            {
                handlers.RemoveAt(i);
                continue;
            }

            if (handler.CanHandlePress())
            {
                handler.AndroidBackPressed();
                return;
            }
        }
    }
}
