/*
 * Makes a draggable UI element that reports whether it was released over the object given to
 * SetDropDetails. On release it looks for a target under the pointer, first through a HUD drop
 * zone and then by per-pixel selection. It then raises ItemDropped with the result, or sends the
 * element back to its origin when it missed.
 */
using System;
using Game;
using Game.Shared;
using UnityEngine;
using UnityCommon.PolyManager2D;

public class DraggableToDropPoint : DraggableUIElement
{
	/// <summary>
	/// Carries the dragged object and whether the drop hit the expected target.
	/// </summary>
	public class ItemDroppedArgs : EventArgs
	{
		public GameObject droppedObject { get; set; }
		public bool droppedOnSurface { get; set; }
	}
	
	public delegate void ItemDroppedDelegate( DraggableToDropPoint sender, ItemDroppedArgs args );
	public event ItemDroppedDelegate ItemDropped;
	
	GameObject dropObject;
	GameObject referenceObject;
	public GameObject ReferenceObject
	{
		get { return referenceObject; }
	}
	
	private struct DelayedTouch
	{
		public Vector3 			touch;
		public ServerTime 	time;
		
		public DelayedTouch( Vector3 touch, ServerTime time )
		{
			this.touch = touch;
			this.time = time;
		}
	}
	
	private const long FOLLOW_DELAY = 200;
	
	Vector3 dropObjPoint;
	float dropObjDist;
	
	protected override void Start()
	{
		base.Start();
		dropObjPoint = Vector3.zero;
		dropObjDist = -1.0f;		
	}
	
	public RecipeStatic recipeStatic;
	/// <summary>
	/// Drop handling runs only on release and before the base press handling.
	/// </summary>
	protected override void OnPress(bool isDown)
	{
		if ( !isDown )
		{
			Vector2 screenPosition = InputManager.GetTouchUp( 0 );
			Ray ray = UICamera.mainCamera.ViewportPointToRay (UICamera.mainCamera.WorldToViewportPoint(gameObject.transform.position));
			RaycastHit hit;
			// The ray goes through the element's own position and hits only the HUD layer; a
			// UIDropZone hit stands for its Target.
			Physics.Raycast (ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("HUD"));
			GameObject objectUnderNGUI = null;
			
			if (hit.collider != null) {
				UIDropZone dropZone = hit.collider.gameObject.GetComponent<UIDropZone>();
				if( dropZone != null ) {
					objectUnderNGUI = dropZone.Target;
				}
			}
			
			if( objectUnderNGUI == null ) {
				// Falls back to per-pixel selection at the touch-up point, and climbs one level to
				// a parent that has a UIGameEntity.
				objectUnderNGUI = SelectPerPixelManager.Instance.SelectGameObject( null, ( int )screenPosition.x, ( int )screenPosition.y );
				
				if( objectUnderNGUI != null ) {
					if( objectUnderNGUI.GetComponent<UIGameEntity>() == null && objectUnderNGUI.transform.parent.GetComponent<UIGameEntity>() != null)
						objectUnderNGUI = objectUnderNGUI.transform.parent.GetComponent<UIGameEntity>().gameObject;
				}
			}
			
			ItemDroppedArgs args = new ItemDroppedArgs();
			args.droppedObject = this.gameObject;
			args.droppedOnSurface = false;
			
			// A hit counts only when it is the object set through SetDropDetails and someone
			// listens; on a match with no listener the element neither returns nor raises an
			// event.
			if( objectUnderNGUI != null && objectUnderNGUI == dropObject )
			{
				if( ItemDropped != null ) 
				{
					args.droppedOnSurface = true;
					
					
					AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundDropItem, AudioManager.SoundContext.ANY);
				}
			}
			else
			{
				ReturnToOrigin( false );
			}
			
			if( ItemDropped != null )
			{
				ItemDropped( this, args );
			}
			
			
		}
		
		base.OnPress( isDown );
	}
	
	//// this is used by drag and drop
	public void SetDropDetails(GameObject dropObject, GameObject referenceObject)
	{
		this.dropObject = dropObject;
		this.referenceObject = referenceObject;
	}
}
