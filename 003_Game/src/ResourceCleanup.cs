/*
 * Singleton that, when asked to clean up, waits fifteen seconds and then unloads unused assets;
 * requests made while a pass is pending are ignored.
 */
using UnityEngine;
using System.Collections;

using UnityCommon.Singleton;

public class ResourceCleanup : SingletonBehaviour<ResourceCleanup>
{
	private Coroutine cleaning = null;
	
	private WaitForSeconds wfs = new WaitForSeconds(15);

	public void cleanup()
	{
		if (cleaning == null)
		{
			cleaning = StartCoroutine(Clean());
		}
	}

	public void touch()
	{
		Debug.Log("Resource Cleaner");
	}

	private IEnumerator Clean()
	{
		yield return wfs;
		
		Debug.LogWarning("Cleanup Resources");
		
		var async = Resources.UnloadUnusedAssets();
		
		while (async.isDone == false)
		{
			yield return async;
		}

		// Cleared only after unloading finishes, so the next cleanup call can start a new pass.
		cleaning = null;
	}
}
