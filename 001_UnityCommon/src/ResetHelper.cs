/*
 * Restarts the game by loading an empty scene, destroying singleton objects, calling OnReset on
 * registered objects and then loading a target scene. Reset runs this as a coroutine on a hidden
 * helper object and rejects overlapping resets until the coroutine finishes. Objects join the
 * reset list through Register.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public interface IResettable
{
    void OnReset();
}

public class ResetHelper : MonoBehaviour
{
    static private ResetHelper instance;

    /// <summary>
    /// Searches the scene on every access and creates a helper object when none exists; the hide
    /// flags keep it out of the hierarchy and out of saves.
    /// </summary>
    static private ResetHelper Instance
    {
        get
        {
            ResetHelper result = FindObjectOfType<ResetHelper>();

            if (result != null)
            {
                instance = result;
            }
            else
            {
                GameObject go = new GameObject("ResetHelper");
                result = go.AddComponent<ResetHelper>();
            }

            result.gameObject.hideFlags = HideFlags.DontSaveInBuild | HideFlags.HideAndDontSave | HideFlags.HideInHierarchy;
            return result;
        }
    }

    static private bool IsResetting = false;

	static private List<IResettable> Resettables = new List<IResettable>();
	
	/// <summary>
	/// Steps run in order: empty scene, singleton teardown, OnReset calls, next scene, then the
	/// callback.
	/// </summary>
	private IEnumerator reset(string emptyScene, string nextScene, Action completeCallback)
	{
        AsyncOperation async = Application.LoadLevelAsync(emptyScene);
        yield return async;
        SOLVEDEXDebug.Log("[RESET HELPER] - Scene Is Cleared");

        UnityCommon.Singleton.SingletonBehaviourBase[] singletons = FindObjectsOfType<UnityCommon.Singleton.SingletonBehaviourBase>();
        for(int i = 0; i < singletons.Length; ++i)
        {
            singletons[i].willRecreate = true;
            // DestroyImmediate removes the whole GameObject within this frame, before the next
            // scene starts loading.
            DestroyImmediate(singletons[i].gameObject);
        }
        SOLVEDEXDebug.Log("[RESET HELPER] - Singletons Cleared");

		// only the current scene can ever setup resets, so remove all of those.
		for( int i = 0; i < Resettables.Count; ++i )
		{
			Resettables[i].OnReset();
		}
        // The list is cleared after the calls, so objects must register again to take part in a
        // later reset.
        Resettables.Clear();
        SOLVEDEXDebug.Log("[RESET HELPER] - IResettables Cleared");

        async = Application.LoadLevelAsync(nextScene);
        yield return async;
		
		if( completeCallback != null )
		{
			completeCallback();
		}
		
		// IsResetting is cleared only after the callback, so a Reset called from inside the
		// callback is rejected.
		IsResetting = false;
	}

    static public void Reset(string emptyScene, string nextScene, Action completeCallback)
    {
		if( IsResetting )
		{
			Debug.LogErrorFormat( "Reset is being called more than once" );
			return;
		}

		IsResetting = true;
        Instance.StartCoroutine(Instance.reset(emptyScene, nextScene, completeCallback));
    }
	
	static public void Register( IResettable resettable )
	{
		// There is no duplicate check, so an object registered twice gets OnReset twice.
		Resettables.Add( resettable );
	}
}
