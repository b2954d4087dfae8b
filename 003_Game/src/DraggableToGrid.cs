/*
 * Turns a UI element into a placeable world entity. Once a drag has moved at least 100 units
 * horizontally, a ray from the touch point finds the first enabled grid chunk and its grid creates
 * the entity asynchronously. When the entity arrives it takes this element's world entity, becomes
 * the grid's selected entity and starts moving, and this element's sprite is hidden. A static busy
 * flag blocks further spawns until the creation callback runs.
 */
using UnityEngine;

using Game;

using UnityCommon.Singleton;

public class DraggableToGrid : DraggableUIElement {
	private const float THRESHOLD_TO_GRID = 100f;

	public EntityStatic entityStatic;	// The entityStatic that represents this
	public WorldEntity worldEntity;		// The worldEntity that represents this
	
	/// <summary>
	/// Static, so it is shared by every draggable: only one spawn can be in flight at a time.
	/// </summary>
	private static bool SendToGridBusy = false;
	private Coroutine dragRoutine = null;

	public delegate void DraggedToGridDelegate(EntityStatic entityStatic, Grid grid, WorldEntity worldEntity);
	public event DraggedToGridDelegate DraggedToGrid;

	protected override void Start() {
		base.Start();
	}

	protected override void OnDrag(Vector2 delta) {
		base.OnDrag(delta);

		// cloning is triggered once we have dragged far enough horizontally
		if (Mathf.Abs(dragDist.x) >= THRESHOLD_TO_GRID) {
			SendToGrid(this);
		}
	}

	/// <summary>
	/// Static re-entry guard held only while SendToGrid scans the raycast hits.
	/// </summary>
	private static bool InSendToGrid;

	private static void SendToGrid (DraggableToGrid dtg) {
		if (InSendToGrid || SendToGridBusy) {
			return;
		}
		InSendToGrid = true;

		Vector3 pos = InputManager.GetTouchDown(0);

		pos.z = Mathf.Infinity;

		Ray ray = Camera.main.ScreenPointToRay (pos);

		RaycastHit[] hits = Physics.RaycastAll(ray, float.MaxValue);

		foreach (RaycastHit hit in hits) {
			if (SendToGridBusy) {
				break;
			}
			if (hit.collider != null) {
				GridChunk gridChunk = hit.collider.GetComponent<GridChunk>();
				if (gridChunk != null && gridChunk.enabled) {
					var grid = gridChunk.Owner;

					System.Action<UIGameEntity> onUIReturned = (UIGameEntity result) => {
						if (result != null) {
							result.InstanceItem = dtg.worldEntity;

							if(dtg == null) {
                                Debug.LogWarningFormat("Draggable was cancelled: {0}", result.name);
                                Destroy(result);
                                SendToGridBusy = false;
                                return;
                            } else {
                                if(dtg.DraggedToGrid != null) {
                                    dtg.DraggedToGrid(dtg.entityStatic, grid, dtg.worldEntity);
                                }

                                grid.SelectedEntity = result;
                                result.StartMoving();
                                result.Show();

                                if(dtg.GetComponent<UI2DSprite>()) {
                                    dtg.GetComponent<UI2DSprite>().enabled = false;
                                }
                            }
						}
						
						// Cleared whether or not an entity came back, so a failed creation also
						// allows new spawns.
						SendToGridBusy = false;
					};

					// prevent click on building spawning 2 buildings from clone
					SendToGridBusy = true;

					// A creation coroutine still running for this element is stopped before a new
					// one starts.
					if(dtg.dragRoutine != null) {
						dtg.StopCoroutine(dtg.dragRoutine);
					}

					dtg.dragRoutine = dtg.StartCoroutine(grid.CreateEntityAtTouchAsync(dtg.entityStatic, true, true, onUIReturned));
					break;
				}
			}
		}
		InSendToGrid = false;
	}
}
