/*
 * Finds the game object under a screen point. It can use a per-pixel sprite test, a physics
 * raycast limited to the "GameEntities" layer, or both, as the SelectionType chooses. When both
 * tests hit, the object whose transform is nearer the main camera wins. There is no state, so
 * callers only pass a screen position and a mode.
 */
using UnityEngine;

public class GameObjectSelection : MonoBehaviour
{
	public enum SelectionType {
		ALL,
		PER_PIXEL_ONLY,
		RAYCAST_ONLY
	}
	
	public static GameObject SelectAt(Vector2 touchPos, SelectionType selectionType) {
		GameObject perPixelSelectedGameObject = null;
		if (selectionType == SelectionType.ALL || selectionType == SelectionType.PER_PIXEL_ONLY) {
			// The screen position is truncated to whole pixels for the per-pixel test.
			perPixelSelectedGameObject = UnityCommon.PolyManager2D.SelectPerPixelManager.Instance.SelectGameObject(
				null, (int)touchPos.x, (int)touchPos.y);
		}
		
		GameObject selectedGameObject =  null;
		if (selectionType == SelectionType.ALL || selectionType == SelectionType.RAYCAST_ONLY) {
			selectedGameObject = SelectViaRaycast(touchPos, 1 << LayerMask.NameToLayer("GameEntities"));
		}
		
		//Colliders returned nothing
		if (perPixelSelectedGameObject == null && selectedGameObject == null) {
			return null;
		}
		
		//Per pixel test returned nothing
		if (perPixelSelectedGameObject == null && selectedGameObject != null) {
			return selectedGameObject;
		}
		
		//Collider test returned nothing
		if (selectedGameObject == null && perPixelSelectedGameObject != null) {
			return perPixelSelectedGameObject;
		}
		
		//Whichever is closest to the camera
		return Vector3.Distance(Camera.main.transform.position, perPixelSelectedGameObject.transform.position) < 
				Vector3.Distance(Camera.main.transform.position, selectedGameObject.transform.position) ? 
					perPixelSelectedGameObject : selectedGameObject;
	}
	
	private static GameObject SelectViaRaycast(Vector2 touchPos, LayerMask layerMask) {
		GameObject selected = null;
		//Select an object.
		Ray ray = Camera.main.ScreenPointToRay(touchPos);
		RaycastHit hit;
		// The Raycast return value is ignored. When nothing is hit, the hit struct is left empty,
		// so the null collider check below decides the result.
		Physics.Raycast(ray, out hit, float.MaxValue, layerMask);
		if ((hit.collider != null)) {
			selected = hit.transform.gameObject;
		}
		return selected;
	}
}
