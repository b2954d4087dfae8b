/*
 * Shows a size-matched grid animation for an entity while it loads that entity's prefab
 * asynchronously. The loaded GameObject is then handed to the caller's callback from a coroutine.
 * Structures and decorations load their own instance prefab. Monsters share one prefab, cached in
 * a static field across instances after the first load, so later monster loads skip the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DLC;
using static DLC.GlobalLookupManager;

using UnityCommon.Anim2D;
using UnityCommon.Util;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;

using Game;
using Game.Shared;
using Image = UnityEngine.UI.Image;


public class UILoadingEntity : UIGameEntity
{
	[ShowInInspector]
	public PrefabRef monsterPrefab;
	/// <summary>
	/// Shared by every instance; once set, monster loads complete without a request.
	/// </summary>
	private static GameObject monsterPrefabCache;

	/// <summary>
	/// Keyed by footprint width on the current island.
	/// </summary>
	[Serializable]
	public class AnimDataDictionary : UDictionary<int, AnimData2D> { }

	ObjLoadRequestManager<GameObject> requestManager = new ObjLoadRequestManager<GameObject>();

	[ShowInInspector]
	public AnimDataDictionary anims;

	public override void Init(EntityStatic entity)
	{
		base.Init (entity);

		//set default anim based on declared width
		WorldEntityStatic w = entity as WorldEntityStatic;
		// With no animation for this width, the renderer keeps whatever it already had.
		int defWidth = w.getWidth(getCurrentIslandId());
		if (anims.ContainsKey(defWidth))
		{
			GetComponentInChildren<AnimRenderer2D>(true).SetAnimData(anims[defWidth], -999999);
		}
	}

	public void Load(EntityStatic entityStatic, Action<GameObject> onLoad)
	{
		ObjLoadRequest<GameObject>.LoadRequestCallback callback = delegate(ObjectRef<GameObject> objRef, GameObject o)
		{
			// Do nothing when destroyed.
			if (this == null)
			{
				return;
			}
			StartCoroutine(OnLoadComplete(onLoad, o));
		};

		// Entity types other than these three start no request, so onLoad is never called.
		switch (entityStatic.getType())
		{
			case EntityType.STRUCTURE:
				StructureStatic structure = GameServerState.Instance.getStaticData().structure(entityStatic.getDatabaseID());
				requestManager.startRequest(this, structure.InstancePrefab, callback);
				break;

			case EntityType.DECORATION:
				DecorationStatic decoration = GameServerState.Instance.getStaticData().decoration(entityStatic.getDatabaseID());
				requestManager.startRequest(this, decoration.InstancePrefab, callback);
				break;
			case EntityType.MONSTER:
				if (monsterPrefabCache == null)
				{
					requestManager.startRequest(this, monsterPrefab, delegate(ObjectRef<GameObject> objRef, GameObject o)
					{
						// Do nothing when destroyed.
						if (this == null)
						{
							return;
						}
						StartCoroutine(OnLoadComplete(onLoad, o));
						// Only set when the instance is still alive on completion, so a destroyed
						// requester leaves the cache empty for the next load.
						monsterPrefabCache = o;
					});
				}
				else
				{
					StartCoroutine(OnLoadComplete(onLoad, monsterPrefabCache));
				}
				break;
		}
	}

	/// <summary>
	/// The callback runs from a coroutine, after the load result is known; subclasses can override
	/// this step.
	/// </summary>
	protected virtual IEnumerator OnLoadComplete(Action<GameObject> onLoad, GameObject result)
	{
		if (onLoad != null)
		{
			onLoad(result);
		}
		yield return null;
	}
}
