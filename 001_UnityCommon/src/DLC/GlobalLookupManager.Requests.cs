using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace DLC
{
	public partial class GlobalLookupManager
	{
		/// <summary>
		/// One line of load-screen progress: a status key and, when denominator is above zero, a
		/// percentage in numerator.
		/// </summary>
		public struct StatusUpdate
		{
			public string status;
			public float numerator;
			public float denominator;
		}

		public partial class ObjLoadRequest<T>
		{
			/// <summary>
			/// Receives the reference that was asked for and the loaded object (null when the load
			/// failed).
			/// </summary>
			public delegate void LoadRequestCallback(ObjectRef<T> objRef, T result);

			/// <summary>
			/// Waits for the load on the GlobalLookupManager, then calls back. The wait outlives
			/// owner, so the callback must check that owner still exists.
			/// </summary>
			public void ManagedWait(MonoBehaviour owner, LoadRequestCallback callback)
			{
				Log("ManagedWait: " + owner + " waits for guid=" + objref.guid);
				manager.StartCoroutine(WaitAndCall(callback));
			}

			private IEnumerator WaitAndCall(LoadRequestCallback callback)
			{
				yield return manager.StartCoroutine(WaitForLoaded());
				callback(objref, ResultObject);
			}
		}

		/// <summary>
		/// Runs loads of DLC objects for one owner and calls back when each is done. The loads run
		/// on the GlobalLookupManager, so a load outlives its owner: callbacks must check that the
		/// owner still exists. cancelRequest drops every load still running, without callbacks.
		/// </summary>
		public class ObjLoadRequestManager<T> where T : UnityEngine.Object
		{
			private List<Coroutine> running = new List<Coroutine>();

			public bool IsLoading
			{
				get { return running.Count > 0; }
			}

			public void startRequest(MonoBehaviour owner, ObjectRef<T> objRef, ObjLoadRequest<T>.LoadRequestCallback callback)
			{
				Log("ObjLoadRequestManager: " + owner + " requests guid=" + objRef.guid);
				LoadRun run = new LoadRun();
				running.Add(run.coroutine = Instance.StartCoroutine(Load(run, objRef, callback)));
			}

			public void cancelRequest()
			{
				foreach (Coroutine coroutine in running)
				{
					Instance.StopCoroutine(coroutine);
				}
				running.Clear();
			}

			private class LoadRun
			{
				public Coroutine coroutine;
			}

			private IEnumerator Load(LoadRun run, ObjectRef<T> objRef, ObjLoadRequest<T>.LoadRequestCallback callback)
			{
				ObjLoadRequest<T> request = Instance.LoadObjectAsync(objRef);
				yield return Instance.StartCoroutine(request.WaitForLoaded());
				running.Remove(run.coroutine);
				callback(objRef, request.ResultObject);
			}
		}
	}

	/// <summary>
	/// Yield it from a coroutine to wait until a DLC object is loaded; Result then holds it (null
	/// when the load failed).
	/// </summary>
	public class WaitForObjLoadRequest<T> : CustomYieldInstruction where T : UnityEngine.Object
	{
		private GlobalLookupManager.ObjLoadRequest<T> request;
		private bool done;

		public WaitForObjLoadRequest(ObjectRef<T> objRef)
		{
			GlobalLookupManager manager = GlobalLookupManager.Instance;
			request = manager.LoadObjectAsync(objRef);
			manager.StartCoroutine(Wait(manager));
		}

		private IEnumerator Wait(GlobalLookupManager manager)
		{
			yield return manager.StartCoroutine(request.WaitForLoaded());
			done = true;
		}

		public override bool keepWaiting
		{
			get { return !done; }
		}

		public T Result
		{
			get { return request.ResultObject; }
		}
	}
}
