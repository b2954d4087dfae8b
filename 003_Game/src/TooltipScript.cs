/*
 * Shows a tooltip label with a parent object's name and follows that object on screen each frame.
 * Init stores the parent, finds the camera that renders the parent's layer, and sets the label.
 * Update maps a point one collider-width to the right of the parent through that camera's viewport
 * into the UI camera's world space.
 */
using UnityEngine;

public class TooltipScript : MonoBehaviour
{
	const float TRANSITION_TIME = 0.2f;
	const int WIDTH = 236;
	const int HEIGHT = 66;

	GameObject parent_;
	public GameObject Parent
	{
		get { return parent_; }
	}
	
	Vector3 worldPos_;
	public Vector3 WorldPos
	{
		get { return worldPos_; }
		set { worldPos_ = value; }
	}

	Camera gameCam_;
	Camera uiCam_;

	public UILabel label_;
	public UITexture texture_;
	
	void Start()
	{
		uiCam_ = NGUITools.FindCameraForLayer( this.gameObject.layer );
	}

	void Update()
	{
		if( parent_ != null )
		{
			Vector3 pos = parent_.gameObject.transform.position;
			// Needs a BoxCollider on the parent or its children; its width sets the tooltip's
			// offset to the right.
			pos.x +=  parent_.GetComponentInChildren<BoxCollider>().bounds.size.x;
			Vector3 screenPos = gameCam_.WorldToViewportPoint( pos );
			Vector3 newPos = uiCam_.ViewportToWorldPoint( screenPos );
			// Depth is set to 0 so the tooltip sits on the UI plane.
			newPos.z = 0.0f;
			
			this.gameObject.transform.position = newPos;
		}
	}
	
	public void Init( GameObject parent )
	{
		gameCam_ = NGUITools.FindCameraForLayer( parent.layer );

		parent_ = parent;

		
		label_.text = parent_.name;
		Show();
	}
	
	public void Show()
	{
	}


}
