/*
 * Shows an info popup for an entity while it is pressed: the press creates the widget under the
 * front popup root, places it beside the touch and reveals it after 0.35 seconds. Releasing,
 * dragging or destroying the object removes the widget and cancels a pending reveal.
 */
using UnityEngine;
using System.Collections;
using Game;

public class DisplayEntityStaticInfo : MonoBehaviour {
	/// <summary>
	/// LEFT places the popup to the left of the touch, RIGHT to the right.
	/// </summary>
	public Alignment alignment;

	public enum Alignment {
		LEFT,
		RIGHT
	}

	public EntityStaticRepresentation entityStaticRepresentation;
	
	private EntityStatic entityStatic;
	private EntityStaticInfoWidget entityStaticInfoWidget;
	private Coroutine showCoroutine;
	
	protected virtual void OnPress(bool isDown) {
		if (isDown) {
			// The assigned representation is preferred; otherwise one on the same object is used.
			EntityStaticRepresentation esr = entityStaticRepresentation;
			if (esr == null) {
				esr = GetComponent<EntityStaticRepresentation>();
			}
			
			if (esr != null && esr.EntityStatic != null) {
				entityStatic = esr.EntityStatic;

				// At most one widget per holder; while one exists, further presses create no
				// other.
				if (entityStaticInfoWidget == null) {
					GameObject entityStaticInfoWidgetPrefab = UIManager.Instance.hud.entityStaticInfoWidgetPrefab;
					
					entityStaticInfoWidget = NGUITools.AddChild(UIManager.Instance.frontPopupRoot.gameObject, entityStaticInfoWidgetPrefab).GetComponent<EntityStaticInfoWidget>();
					entityStaticInfoWidget.Init(entityStatic);
					
					PositionPopUp(entityStaticInfoWidget.gameObject, this.gameObject);

					// show the popup only after a short hold
					entityStaticInfoWidget.gameObject.SetActive(false);
					showCoroutine = StartCoroutine(ShowOnDelay(entityStaticInfoWidget.gameObject, 0.35f));
				}
			}
		} else {
			DestroyPopUp();
		}
	}

	private IEnumerator ShowOnDelay(GameObject go, float time) {
		yield return new WaitForSeconds(time);
		go.SetActive(true);
	}
	
	protected virtual void OnDestroy() {
		DestroyPopUp();
	}

	protected virtual void OnDrag(Vector2 delta) {
		// A drag update with zero movement keeps the popup.
		if (delta != Vector2.zero) {
			DestroyPopUp();
		}
	}

	private void PositionPopUp(GameObject popup, GameObject target) {
		// Without an active touch the popup keeps the position it was created with.
		if (InputManager.IsTouchDown(0)) {
			Vector2 touchDown = InputManager.GetTouchDown(0);
			Vector3 worldPos = UICamera.mainCamera.ScreenToWorldPoint (new Vector3 (touchDown.x, touchDown.y, 0));
			Transform panelTransform = UIManager.Instance.frontPopupRoot.transform;
			UIWidget panelClipBoundsWidget = UIManager.Instance.frontPopupBoundsWidget;
			
			// Horizontal offset of half the popup width plus 100 units, negated for LEFT.
			Vector3 sign = new Vector3(popup.GetComponent<UIWidget>().width / 2f + 100f, 0, 0);
			if (alignment == Alignment.LEFT)
				sign *= -1;
			
			popup.transform.localPosition = panelTransform.transform.InverseTransformPoint(worldPos) + sign;
			
			// get the clip panel's bounds
			Bounds panelClipBounds = NGUIMath.CalculateRelativeWidgetBounds(panelTransform, panelClipBoundsWidget.transform);
			
			// get the popup's center position in local coordinates
			Bounds popupBounds = NGUIMath.CalculateRelativeWidgetBounds(panelTransform, popup.transform);

			// Get the point to correct.
			Vector2 offset = NGUIMath.ConstrainRect(popupBounds.min, popupBounds.max, panelClipBounds.min, panelClipBounds.max);

			// Set corrected position.
			popup.transform.localPosition = popup.transform.localPosition + new Vector3(offset.x, offset.y, 0);
		}
	}

	private void DestroyPopUp() {
		// The reveal coroutine is stopped first so it cannot activate a widget being destroyed.
		if (showCoroutine != null) {
			StopCoroutine(showCoroutine);
			showCoroutine = null;
		}

		if (entityStaticInfoWidget != null) {
			NGUITools.Destroy(entityStaticInfoWidget.gameObject);
		}
	}
}
