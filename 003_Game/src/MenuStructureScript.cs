/*
 * Spawns marker objects at an entity's HUD anchor points when the menu starts, and removes them
 * when the menu is popped. Awake creates the shared dropPoints list. Start then runs
 * GatherDropPoints, which reads the target's EntitySpriteAnchors, before DrawActivityPoints, which
 * reuses that component. Each HUD-located anchor set yields one element per drop point:
 * GatherDropPoints parents them to this menu, and DrawActivityPoints parents them to the HUD root.
 * Every element goes into dropPoints so that Pop can destroy each one.
 */
using UnityEngine;
using System.Collections.Generic;

using Game.Shared.Command;
using Game.Shared;

public class MenuStructureScript : MenuScript {
	// ================================================================================================================
	// Protected Data -------------------------------------------------------------------------------------------------
	// ----------------------------------------------------------------------------------------------------------------
	protected EntitySpriteAnchors activityPoints;
	/// <summary>
	/// Owns the elements spawned by both gathering passes; Pop destroys them and empties the list.
	/// </summary>
	protected List<GameObject> dropPoints;
	
	// ================================================================================================================
	// Constructor Methods --------------------------------------------------------------------------------------------
	// ----------------------------------------------------------------------------------------------------------------
	protected override void Start() {
		// Must run first because it assigns activityPoints, which DrawActivityPoints only reads;
		// with no target, activityPoints stays null and no HUD elements are drawn.
		GatherDropPoints();
		DrawActivityPoints ();
		base.Start ();
	}
	
	protected override void Awake () {
		base.Awake();
		dropPoints = new List<GameObject>();
	}
	
	// ================================================================================================================
	// Use Methods ----------------------------------------------------------------------------------------------------
	// ----------------------------------------------------------------------------------------------------------------
	void DrawActivityPoints() {
		//HUD
		if (activityPoints){
			foreach (EntityAnchorSet aSet in activityPoints.anchorSets) {
				if (aSet.location == EntityAnchorSet.AnchorLocation.HUD) {
					foreach (Vector2 aPoint in aSet.dropPoints) {
						// Only prefabs carrying a SpriteAnchor are drawn here, since the new
						// element's SpriteAnchor is initialised with the target.
						if (aSet.objectToCreate.GetComponent<SpriteAnchor>() != null)
						{
							GameObject newElement = NGUITools.AddChild(UIManager.Instance.hud.gameObject, aSet.objectToCreate);
							// DropPointToWorldPos turns the anchor point into the world position
							// the element tracks, with a zero offset.
							newElement.GetComponent<UIFollowPosition>().Init(activityPoints.DropPointToWorldPos(aPoint), Vector2.zero);
							newElement.GetComponent<SpriteAnchor>().Init(target);
							dropPoints.Add(newElement);
						}
					}
				}
			}
		}
	}
	
	public override void Pop() {
		base.Pop();
		foreach(GameObject elements in dropPoints) {
			NGUITools.Destroy(elements.gameObject);
		}
		dropPoints.Clear();
	}
	
	// ================================================================================================================
	// Protected Methods ----------------------------------------------------------------------------------------------
	// ----------------------------------------------------------------------------------------------------------------
	protected void GatherDropPoints() {
		if (target != null) {
			activityPoints = target.GetComponent<EntitySpriteAnchors>();
			if (activityPoints) {
				foreach(EntityAnchorSet aSet in activityPoints.anchorSets) {
					if (aSet.location == EntityAnchorSet.AnchorLocation.HUD){
						foreach (Vector2 aPoint in aSet.dropPoints) {
							GameObject newElement = NGUITools.AddChild(gameObject, aSet.objectToCreate);
							newElement.GetComponent<UIFollowPosition>().Init(activityPoints.DropPointToWorldPos(aPoint), Vector2.zero);
							dropPoints.Add(newElement);
						}
					}
				}
			}
		}
	}
}
