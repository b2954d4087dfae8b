/*
 * Fits its own RectTransform to the safe area from UISettings, converting that area from screen
 * space into the root canvas's local space. It runs on Start and whenever the canvas hierarchy
 * changes. It does nothing until there is a root canvas that has a world camera and a non-zero
 * size, and it also skips an area equal to the last one applied.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class SafeCanvas : UIBehaviour
	{
		private RectTransform rectTransform;
		private Canvas rootCanvas;
	
		/// <summary>
		/// Holds the last safe area applied, which UpdateSafeArea compares against before doing any
		/// work.
		/// </summary>
		private Rect lastSafeArea = new Rect(0, 0, 0, 0);
		
		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null)
				{
					rectTransform = GetComponent<RectTransform>();
				}
				return rectTransform;
			}
		}

		/// <summary>
		/// Caches the first canvas on this object or its ancestors that is a root canvas; if none
		/// is found it stays null, and each later access searches again.
		/// </summary>
		public Canvas RootCanvas
		{
			get
			{
				if (rootCanvas == null)
				{
					var canvases = GetComponentsInParent<Canvas>();
					foreach (var c in canvases)
					{
						if (c.isRootCanvas)
						{
							rootCanvas = c;
							break;
						}
					}
				}
				return rootCanvas;
			}
		}
	
		protected override void Start()
		{
			base.Start();
			UpdateSafeArea ();
		}
	
		protected override void OnCanvasHierarchyChanged ()
		{
			UpdateSafeArea ();
		}
	
		private void UpdateSafeArea ()
		{
			if (
                RootCanvas == null 
                || RootCanvas.worldCamera == null 
                || (RootCanvas.transform as RectTransform).rect.size == Vector2.zero
            )
				return;
			var safeArea = UISettings.SafeArea;
			// Prevent validation from doing anything is nothing has changed
			if (lastSafeArea == safeArea)
				return;
			lastSafeArea = safeArea;
			Rect safeRect = safeArea;
			// Each corner goes from screen point to world point through the canvas camera, then
			// into the root canvas's local space.
			safeRect.min = RootCanvas.transform.InverseTransformPoint(RootCanvas.worldCamera.ScreenToWorldPoint(safeArea.min));
			safeRect.max = RootCanvas.transform.InverseTransformPoint(RootCanvas.worldCamera.ScreenToWorldPoint(safeArea.max));
			RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			RectTransform.offsetMin = new Vector2(0.5f, 0.5f);
			RectTransform.offsetMax = new Vector2(0.5f, 0.5f);
			// With centred anchors and a zero pivot, anchoredPosition places the lower-left corner
			// relative to the parent's centre.
			RectTransform.pivot = Vector2.zero;
			RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, safeRect.size.x);
			RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, safeRect.size.y);
			RectTransform.anchoredPosition = safeRect.position;
		}
	}
}
