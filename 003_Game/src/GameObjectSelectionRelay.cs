/*
 * Turns this object's box collider off while a different entity on the grid is lifted, and back on
 * once a different entity's placement is submitted. While the collider is off, raycasts pass
 * through it. It subscribes only when a BoxCollider exists, and unsubscribes on destroy.
 */
using UnityEngine;

public class GameObjectSelectionRelay : MonoBehaviour
{
	public UIGameEntity gameEntity;
	private BoxCollider boxCollider;
	
	private void Start ()
	{
		this.boxCollider = GetComponent<BoxCollider>();
		if (this.boxCollider != null) {
			gameEntity.Grid.GridObjectLifted += Grid_GridObjectLifted;
			gameEntity.Grid.ObjectPlacementSubmission += Grid_ObjectPlacementSubmission;
		}
	}

	private void Grid_GridObjectLifted (UIGameEntity gameEntity)
	{
		if (gameEntity != this.gameEntity) {
			boxCollider.enabled = false;
		}
	}

	private void Grid_ObjectPlacementSubmission (Grid.ObjectPlacementArgs args)
	{
		if (args.Ent != this.gameEntity) {
			boxCollider.enabled = true;
		}
	}

	private void OnDestroy() {
		if (this.gameEntity != null && this.gameEntity.Grid != null) {
			this.gameEntity.Grid.GridObjectLifted -= Grid_GridObjectLifted;
			this.gameEntity.Grid.ObjectPlacementSubmission -= Grid_ObjectPlacementSubmission;
		}
	}
}
