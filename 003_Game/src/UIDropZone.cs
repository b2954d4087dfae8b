/*
 * Marks a drop target for a game object or entity and exposes its BoxCollider, which starts
 * disabled unless enabled is passed.
 */
using UnityEngine;

public class UIDropZone : MonoBehaviour {
	GameObject target;
	public GameObject Target
	{
		get{return target;}
	}
	public BoxCollider Collider
	{
		get;set;
	}
	
	public void Init(UIGameEntity entity, bool enabled = false)
	{
		Init (entity.gameObject, enabled);
		// The entity overload also makes an attached UIFollowEntity track the entity at its
		// camera-center offset.
		UIFollowEntity follow = GetComponent<UIFollowEntity>();
		if(follow != null)
		{
			follow.Init(entity, entity.CameraCenterOffset);
		}
	}

	public void Init(GameObject go, bool enabled = false)
	{
		target = go;
		Collider = GetComponent<BoxCollider>();
		Collider.enabled = enabled;
	}


}
