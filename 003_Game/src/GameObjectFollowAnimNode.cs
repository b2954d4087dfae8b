/*
 * Keeps this object on a named node of the target entity's 2D animation, raised by half its own
 * sprite height. Start looks up the node id. It re-looks it up whenever the renderer switches
 * animation, and LateUpdate moves the object there each frame.
 */
using UnityEngine;

public class GameObjectFollowAnimNode : MonoBehaviour
{
	public UIGameEntity	targetEntity;
	
	public string nodeString;
	private int nodeId;
	private UnityCommon.Anim2D.AnimRenderer2D animRenderer;
	private SpriteRenderer polyRenderer;
	
	private UnityCommon.Anim2D.AnimData2D lastAnim;
	
	void Start() {		
		polyRenderer = GetComponent<SpriteRenderer>();
		this.animRenderer = targetEntity.GetAnimRenderer();
		this.animRenderer.OnAfterAnimChange+= animRenderer_OnAnimChange;
		if (this.animRenderer == null) {
			Debug.Log("ERROR: No anim renderer found.");
		}
		UpdateNodeID();
		if (nodeId == -1) {
			Debug.Log("ERROR: No node found under the name: "+nodeString);
		}
	}

	private void UpdateNodeID() {
		// A result of -1 means the name was not found, and LateUpdate skips moving while it stays
		// -1.
		this.nodeId = this.animRenderer.AnimController.FindNodeIDByName(nodeString);
		this.lastAnim = this.animRenderer.AnimData;
	}
	
	private void animRenderer_OnAnimChange(UnityCommon.Anim2D.AnimRenderer2D anim, UnityCommon.Anim2D.AnimData2D oldanimdata, UnityCommon.Anim2D.AnimData2D newanimdata)
	{
		// A null new animation keeps the previous node id.
		if (newanimdata == null) {
			return;
		}
		UpdateNodeID();
	}
	
	private void LateUpdate() {
		if (nodeId != -1 && animRenderer != null && polyRenderer.sprite != null) {
			// Example: a sprite rect height of 100 and a local scale y of 2 give 100/2 * 2 * 0.02
			// * 0.5 = 1 unit of upward offset.
			gameObject.transform.localPosition = this.animRenderer.GetNodeLocalPosition(nodeId, -0.01f) + new Vector3(0, (polyRenderer.sprite.rect.height / 2)*gameObject.transform.localScale.y*0.02f*0.5f, 0);
		}
	}
}
