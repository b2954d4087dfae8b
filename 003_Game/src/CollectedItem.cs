/*
 * Flies the icon of a collected inventory entity from an origin object to a target object along a
 * quadratic Bezier curve in UI space, then raises TweenCompleted and destroys itself. Init copies
 * the entity, finds the cameras that render the origin and target layers, sets the scale tween for
 * each end and places the item at its start point. Every frame, Update turns elapsed time over
 * travelTime into a curve position. An optional quantity label floats upward and fades on its own.
 */
using UnityEngine;
using DG.Tweening;

public class CollectedItem : MonoBehaviour {

	public delegate void TweenStartedDelegate (CollectedItem item);
	public delegate void TweenCompletedDelegate (CollectedItem item);

	const float CONTROL_DIST_FROM_ORIGIN = 0.5f;

	public UI2DSprite sprite;

    public float timeCreated;

	public float travelTime;

	public Vector3 origin;

	public Vector3 target;

	public Vector3 control;

	public GameObject originGO;

	public GameObject targetGO;

	public Camera originCamera;

	public Camera targetCamera;

	public UILabel quantityLabel;
    public Shader Anim2DNormalAlpha;

	public bool displayQuantity = false;

	public event TweenStartedDelegate TweenStarted;
	public event TweenCompletedDelegate TweenCompleted;

	private TweenScale scaleTween;

	private Game.InventoryEntity inventoryEntity;

	public Game.InventoryEntity InventoryEntity {

		get {
			return inventoryEntity;
		}
	}

	void Awake() {

		// The travel clock starts here at creation, not in Init.
		this.timeCreated = Time.time;
		this.scaleTween = GetComponent<TweenScale> ();
		this.originCamera = null;
		this.targetCamera = null;
	}

	// Update is called once per frame
	void Update () {
        float completion = Completion ();
		if (completion >= 1f) {
			if (TweenCompleted != null) {
				TweenCompleted (this);
			}
			NGUITools.Destroy (gameObject);
		} else {
			this.gameObject.transform.localPosition = BezierTweenToTarget ();
		}
	}

	public void Init(GameObject origin, GameObject target, Game.InventoryEntity inventoryEntity, GameObject particleEffect = null) {
		
		// A new entity is built from the id and count, so the item holds its own instance rather
		// than the caller's.
		this.inventoryEntity = new Game.InventoryEntity (inventoryEntity.getDatabaseID (), inventoryEntity.getCount ());

		if (particleEffect != null) {
			NGUITools.AddChild( gameObject, particleEffect );
		}

		// The origin is captured once as a world position. The target is kept as an object and
		// re-read every frame, so the item follows a moving target.
		this.origin = origin.transform.position;
		this.targetGO = target;

		if (displayQuantity) {
			this.DisplayQuantity ();
		}

		// Picks the first camera whose culling mask includes each object's layer; for example,
		// layer 5 is tested against mask bit 32.
		Camera[] cameras = Camera.allCameras;
		foreach (Camera cam in cameras) {

			if ((this.originCamera == null) && ((cam.cullingMask & (1 << origin.layer)) > 0)) {
				this.originCamera = cam;
			}

			if ((this.targetCamera == null) && ((cam.cullingMask & (1 << targetGO.layer)) > 0)) {
				this.targetCamera = cam;
			}
		}

		sprite.load (inventoryEntity.getStaticData ().IconRef);

		// A CameraScroller zoom of 0.5 gives 1 - 0.4 = 0.6. Without a CameraScroller the scale is
		// 1.
		float DEPTH_SCALE = (Camera.main.GetComponent<CameraScroller>() != null) ? 1f - 0.8f * Camera.main.GetComponent<CameraScroller>().CurrentZoom : 1f;

		// An end seen by the UI camera uses unit scale, while an end seen by a world camera uses
		// the zoom-dependent scale.
		scaleTween.from = originCamera == UICamera.mainCamera ? Vector3.one : new Vector3(DEPTH_SCALE, DEPTH_SCALE, DEPTH_SCALE);
		scaleTween.to = targetCamera == UICamera.mainCamera ? Vector3.one : new Vector3(DEPTH_SCALE, DEPTH_SCALE, DEPTH_SCALE);
		
		scaleTween.ResetToBeginning ();

		// The start position is set before the tween plays, so the first frame is not drawn at the
		// prefab position.
		this.transform.localPosition = BezierTweenToTarget ();

		scaleTween.PlayForward ();

		if (TweenStarted != null) {
			TweenStarted (this);
		}
	}

	float Completion() {
		return ((Time.time - timeCreated) / travelTime);
	}

	private Vector3 BezierTweenToTarget() {

		float t = Completion();
		Vector3 originV = this.originCamera.WorldToViewportPoint (origin);
		originV.z = 0;
		Vector3 targetV = this.targetCamera.WorldToViewportPoint (this.targetGO.transform.position);

		Vector3 control = this.ComputeControlPoint (originV, targetV);

		//Convert from viewport to desired screen points
		Vector3 v0 = UICamera.mainCamera.ViewportToScreenPoint (originV);
		Vector3 v1 = UICamera.mainCamera.ViewportToScreenPoint (targetV);
		Vector3 v2 = UICamera.mainCamera.ViewportToScreenPoint (control);

		// This is the quadratic Bezier formula with v2 as the control point: it returns v0 at t =
		// 0 and v1 at t = 1.
		Vector3 posV = (1 - t) * (1 - t) * v0 + 2 * (1 - t) * t * v2 + t * t * v1;
		// Converts screen pixels into the UI root's virtual units.
		posV *= UIRoot.GetPixelSizeAdjustment (this.gameObject);
		return posV;
	}

	/// <summary>
	/// The control point is taken halfway along the line, then offset by 0.75 of the difference
	/// vector with one component negated. For origin (0.2,0.2) and target (0.6,0.4), dist is
	/// (0.4,0.2) and perp is (-0.4,0.2), giving control (0.1,0.45).
	/// </summary>
	private Vector3 ComputeControlPoint(Vector3 viewportPoint1, Vector3 viewportPoint2) {

		Vector3 dist = new Vector3 (viewportPoint2.x - viewportPoint1.x, viewportPoint2.y - viewportPoint1.y);
		Vector3 perp = new Vector3 (dist.x, dist.y, 0);
		if (perp.y > 0) {
			perp.x *= -1;
		} else {
			perp.y *= -1;
		}

		Vector3 control = viewportPoint1 + (CONTROL_DIST_FROM_ORIGIN * dist);
		control += (perp * 0.75f);

		return control;
	}

	private Vector3 WorldToScreen( Vector3 worldPoint ) {
		Vector3 point = worldPoint;

		// Maps the point through the main camera's viewport into UI camera screen space, then into
		// UI units.
		point = Camera.main.WorldToViewportPoint(point);
		point = UICamera.mainCamera.ViewportToScreenPoint(point);
		point *= UIRoot.GetPixelSizeAdjustment (this.gameObject);
		return point;
	}

	public void DisplayQuantity() {
		
		if (this.quantityLabel == null) {
			return;
		}

		// The label is moved to the item's parent so it stays in place instead of following the
		// flying item.
		this.quantityLabel.gameObject.SetActive (true);
		this.quantityLabel.text = "+" + inventoryEntity.getCount();
		FontProperties.ApplyProperties( this.inventoryEntity.getStaticData().fontProperties, this.quantityLabel );
		this.quantityLabel.transform.SetParent( transform.parent );
		this.quantityLabel.transform.localScale = Vector3.one;

		// Animate Monster Num and fade out
		this.quantityLabel.transform.DOLocalMoveY (this.quantityLabel.transform.localPosition.y + 50, 1f).SetEase (Ease.OutQuad).OnComplete( () => {
			NGUITools.Destroy( this.quantityLabel );
		});

		// The label rises 50 units over 1 s, and the fade runs from 0.4 s to 0.9 s. It is
		// therefore invisible before the move completes and destroys it.
		DOTween.To (x => this.quantityLabel.alpha = x, 1, 0f, 0.5f).SetDelay (0.4f).SetEase (Ease.InQuad);
	}
}
