/*
 * Marks an object as a recipe drop surface bound to one game entity.
 */
using UnityEngine;

using Game;

public class DragDropRecipeSurface : MonoBehaviour {	
	public UIGameEntity target;
}
