/*
 * Lists the items unlocked at one player level and shows a detail popup for whichever one is held.
 * Init takes every static item of exactly that level that has an icon and is not a recipe or loot
 * table, sorts it with UnlockSort and adds one entry per item, parked off to the side until
 * TweenItemsToOrigin slides them in. Pressing an entry borrows one of four reusable popups into
 * popupPanel and shows it after a short delay. Releasing, dragging or pressing Done stops that
 * delay and returns the popup to popupRoot. TransitionComplete sends the level-up event only once
 * the menu has finished closing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Game;
using Game.Shared;

public class LevelUpMenuScript : MenuScript
{
	/// <summary>
	/// When the grid has this many entries or fewer, Init hides the arrows, backing and scroll bar,
	/// and TweenItemsToOrigin centers the grid instead of letting it scroll.
	/// </summary>
	private const int MAX_PER_PAGE = 3;
	private const int ADDITIONAL_POPUP_SPACING = 100;

	public GameObject levelUpItemPrefab;

	public GameObject infoPopupMonsterPrefab;
	public GameObject infoPopupStructurePrefab;
	public GameObject infoPopupDecorationPrefab;
	public GameObject infoPopupIngredientPrefab;
	/// <summary>
	/// Created once in Init under popupRoot and reused for every press, so only one of each exists
	/// per menu.
	/// </summary>
	private GameObject infoPopupMonster;
	private GameObject infoPopupStructure;
	private GameObject infoPopupDecoration;
	private GameObject infoPopupIngredient;

	public UILabel levelLabel;
	public UIGrid unlockGrid;
	public UIScrollView scrollView;
	public GameObject levelStar;

    public GameObject popupRoot;
    public UIPanel popupPanel;
	public UIWidget popupAreaWidget;
    public GameObject popupFade;
    /// <summary>
    /// Null when no popup is borrowed; the press handler sets it, and release, drag or Done move
    /// the popup back under popupRoot and clear it.
    /// </summary>
    private GameObject activePopup;

	/// <summary>
	/// Lower values sort first when two entries differ in type, e.g. MONSTER (0) comes before
	/// STRUCTURE (1) and CASTLE (2).
	/// </summary>
	private static readonly Dictionary<EntityType, int> sortOrder = new Dictionary<EntityType, int>(EntityTypeComparer.Instance) {
		{ EntityType.INVALID, 10 },
		{ EntityType.GENERIC, 5 },
		{ EntityType.MONSTER, 0 },
		{ EntityType.STRUCTURE, 1 },
		{ EntityType.OBSTACLE, 6 },
		{ EntityType.NURSERY, 3 },
		{ EntityType.CASTLE, 2 },
		{ EntityType.DECORATION, 4 },
		{ EntityType.LOOT_TABLE, 7},
		{ EntityType.RECIPE, 8}
	};

	/// <summary>
	/// Set only when the grid has children; they stay null on an empty level, which turns
	/// ScrollViewDragged into a no-op.
	/// </summary>
	private UIWidget firstEntry;
	private UIWidget lastEntry;
	public UI2DSprite leftScrollArrow;
	public UI2DSprite rightScrollArrow;
	public UI2DSprite scrollBarBacking;
	private int level;
	/// <summary>
	/// Handle to the pending ShowOnDelay, kept so a release, drag or Done can stop the popup before
	/// it appears.
	/// </summary>
	Coroutine showTooltipCoroutine;

	public void Init(int level)
	{
		// Stays hidden until Show fires the Enter trigger.
		this.animator.Play("Hidden");
		this.level = level;

		levelLabel.text = level.ToString();

		scrollView.GetComponent<UIPanel>().onClipMove += ScrollViewDragged;

		IEnumerable<EntityStatic> query = GameServerState.Instance.getStaticData().itemList()
			.Where(item => item.Value.getLevel() == level && 
				item.Value.getType() != EntityType.RECIPE && 
				item.Value.getType() != EntityType.LOOT_TABLE && 
				!item.Value.IconRef.IsNull)
			.Select(item => item.Value);
		List<EntityStatic> entitiesList = query.ToList();
		entitiesList.Sort(UnlockSort);
		for (int i = 0; i < entitiesList.Count; i++)
		{
			GameObject go = (GameObject)NGUITools.AddChild(unlockGrid.gameObject, levelUpItemPrefab);

			LevelUpEntry entry = go.GetComponent<LevelUpEntry>();
			entry.EntityPressed += LevelUpEntry_EntityPressed;
			entry.EntityDragged += LevelUpEntry_EntityDragged;

			entry.Init(entitiesList[i]);
			go.GetComponent<UIDragScrollView>().scrollView = scrollView;

			// Entries start 1000 units to the right with the tween disabled, so nothing moves
			// until TweenItemsToOrigin plays it; the delay staggers them, e.g. the third entry (i
			// = 2) starts 0.3 s after the first.
			entry.animationObject.transform.localPosition = new Vector3(1000, 0, 0);
			
			entry.tweenPosition.enabled = false;
			entry.tweenPosition.from = entry.animationObject.transform.localPosition;
			entry.tweenPosition.to = Vector3.zero;
			entry.tweenPosition.delay = .15f * i;
			entry.tweenPosition.ResetToBeginning();
		}

		unlockGrid.Reposition();

		if (unlockGrid.transform.childCount <= MAX_PER_PAGE)
		{
			leftScrollArrow.gameObject.SetActive(false);
			rightScrollArrow.gameObject.SetActive(false);
			scrollBarBacking.gameObject.SetActive(false);

			scrollView.horizontalScrollBar.gameObject.SetActive(false);
		}

		// An empty grid leaves firstEntry and lastEntry unset, since GetChild(0) would fail.
		if (unlockGrid.transform.childCount > 0) {
			firstEntry = unlockGrid.GetChild(0).GetComponent<UIWidget>();
			lastEntry = unlockGrid.GetChild(unlockGrid.transform.childCount - 1).GetComponent<UIWidget>();
		}

		infoPopupDecoration = (GameObject)NGUITools.AddChild(popupRoot, infoPopupDecorationPrefab);
		infoPopupMonster = (GameObject)NGUITools.AddChild(popupRoot, infoPopupMonsterPrefab);
		infoPopupStructure = (GameObject)NGUITools.AddChild(popupRoot, infoPopupStructurePrefab);
		infoPopupIngredient = (GameObject)NGUITools.AddChild(popupRoot, infoPopupIngredientPrefab);

		// Re-anchors the popup panel and its bounds widget whenever the menu widget changes, so
		// PositionPopUp clamps against current sizes.
		GetComponent<UIWidget>().onChange += MenuScaled;
		ScaleToScreen();
	}

	private void MenuScaled()
	{
        this.popupPanel.UpdateAnchors();
		this.popupAreaWidget.UpdateAnchors();
	}

	/// <summary>
	/// An arrow goes to full alpha when its end entry is hidden and lies past the menu's origin on
	/// that side (x &lt; 0 for the first entry, x &gt; 0 for the last). It dims to 0.25 with scale
	/// reset once the entry is visible, and is left unchanged otherwise. The alpha checks avoid
	/// rewriting the same value on every clip move.
	/// </summary>
	private void ScrollViewDragged(UIPanel panel)
	{
		if (firstEntry != null && lastEntry != null) {
			if (!firstEntry.isVisible && transform.InverseTransformPoint(firstEntry.transform.TransformPoint(firstEntry.transform.localPosition)).x < 0) {
				if (leftScrollArrow.alpha != 1.0f) {
					leftScrollArrow.alpha = 1.0f;
				}			
			}
			else if (firstEntry.isVisible) {
				if (leftScrollArrow.alpha != 0.25f) {
					leftScrollArrow.alpha = 0.25f;
					leftScrollArrow.transform.localScale = Vector3.one;
				}
			}
			if (!lastEntry.isVisible && transform.InverseTransformPoint(lastEntry.transform.TransformPoint(lastEntry.transform.localPosition)).x > 0) {
				if (rightScrollArrow.alpha != 1.0f) {
					rightScrollArrow.alpha = 1.0f;
				}				
			}
			else if (lastEntry.isVisible) {
				if (rightScrollArrow.alpha != 0.25f) {
					rightScrollArrow.alpha = 0.25f;
					rightScrollArrow.transform.localScale = Vector3.one;
				}
			}
		}
	}

	/// <summary>
	/// Closes a showing popup the same way a release does before popping the menu.
	/// </summary>
	public void DoneButtonPressed()
	{		
		if (this.activePopup != null && this.activePopup.activeSelf)
        {
			if (this.showTooltipCoroutine != null)
			{
				StopCoroutine (this.showTooltipCoroutine);
				this.showTooltipCoroutine = null;
			}

			if (this.activePopup)
			{
				this.activePopup.transform.parent = popupRoot.transform;
				this.activePopup = null;
			}
			popupFade.SetActive(false);
        }

		// Close menu
		Pop();
	}
	

	protected override void TransitionComplete()
	{
		// Sent here, after the closing transition, and not when Done is pressed.
		UIManager.Instance.hud.SendPlayerLevelUpEvent(level);
		UIManager.Instance.hud.contextbar_.Enable();
		
		base.TransitionComplete();
	}

	/// <summary>
	/// Runs the slide-in that Init set up; it also refreshes the arrows once because no drag has
	/// happened yet.
	/// </summary>
	public void TweenItemsToOrigin()
	{
		if (unlockGrid.transform.childCount <= MAX_PER_PAGE)
		{
			scrollView.GetComponent<UICenterOnChild>().enabled = true;
			scrollView.GetComponent<UICenterOnChild>().CenterOn(unlockGrid.transform);
			scrollView.GetComponent<UICenterOnChild>().Recenter();
		}

		ScrollViewDragged(scrollView.panel);

		for (int i = 0; i < unlockGrid.transform.childCount; i++)
		{
			Transform child = unlockGrid.transform.GetChild(i);

			LevelUpEntry entry = child.GetComponent<LevelUpEntry>();
			entry.tweenPosition.PlayForward();
			child.GetComponent<UIWidget>().MarkAsChanged();
		}
	}

	#region Entry events

	/// <summary>
	/// STRUCTURE and DECORATION share the decoration popup, and every other type uses the
	/// ingredient popup. The popup is filled and positioned while inactive and appears with the
	/// fade 0.35 s later, so a quick tap that releases sooner shows nothing.
	/// </summary>
	private void LevelUpEntry_EntityPressed(LevelUpEntry.EntityPressedArgs args)
	{
		if (args.isDown)
		{
			switch (args.entityStatic.getType())
			{
			case EntityType.MONSTER:
				this.activePopup = infoPopupMonster;
				break;
			case EntityType.STRUCTURE:
			case EntityType.DECORATION:
				this.activePopup = infoPopupDecoration;
				break;
			default:
				this.activePopup = infoPopupIngredient;
				break;
			}

			LevelUpEntry entry = args.entry;

			this.activePopup.transform.parent = popupPanel.transform;

			this.activePopup.GetComponent<InfoPopup>().DisplayEntity(entry.EntityStatic);
			this.PositionPopUp(this.activePopup, entry.gameObject);
			
			this.activePopup.SetActive(false);
			popupFade.SetActive(false);

			this.showTooltipCoroutine = StartCoroutine(this.ShowOnDelay(this.activePopup.gameObject, 0.35f));
		}
		else
		{
			if (this.showTooltipCoroutine != null)
			{
				StopCoroutine (this.showTooltipCoroutine);
				this.showTooltipCoroutine = null;
			}

			if (this.activePopup)
			{
				this.activePopup.transform.parent = popupRoot.transform;
				this.activePopup = null;
			}
			popupFade.SetActive(false);
		}
	}

    private System.Collections.IEnumerator ShowOnDelay(GameObject go, float time)
    {
		yield return new WaitForSeconds(time);
		go.SetActive(true);
        popupFade.SetActive(true);
    }

	/// <summary>
	/// A press that turns into a scroll cancels the pending popup; the fade is hidden only if a
	/// popup was borrowed.
	/// </summary>
	private void LevelUpEntry_EntityDragged()
	{
		if (this.showTooltipCoroutine != null)
		{
			StopCoroutine (this.showTooltipCoroutine);
			this.showTooltipCoroutine = null;
		}

        if (this.activePopup)
		{
			this.activePopup.transform.parent = popupRoot.transform;
			this.activePopup = null;

            popupFade.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// Acts only while touch 0 is down; otherwise the popup keeps its last position. It is first
	/// placed left of the touch by half its width plus 100. ConstrainRect then shifts it inside
	/// popupAreaWidget's bounds, and the fade follows it.
	/// </summary>
	private void PositionPopUp(GameObject popup, GameObject target)
	{
		if (InputManager.IsTouchDown(0))
		{
			Vector2 mousePos = InputManager.GetTouchDown(0);
			Vector3 mouseWorld = UICamera.mainCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 0));
            popup.transform.localPosition = this.popupPanel.transform.InverseTransformPoint(mouseWorld) - new Vector3(popup.GetComponent<UIWidget>().width / 2f + 100f, 0, 0);

			Bounds panelBounds = NGUIMath.CalculateRelativeWidgetBounds(this.popupPanel.transform, this.popupAreaWidget.transform);
			Bounds objBounds = NGUIMath.CalculateRelativeWidgetBounds(this.popupPanel.transform, popup.transform);
			Vector2 diff = NGUIMath.ConstrainRect(objBounds.min, objBounds.max, panelBounds.min, panelBounds.max);
            popup.transform.localPosition += new Vector3(diff.x, diff.y, 0);

            this.popupFade.transform.localPosition = popup.transform.localPosition;
		}
	}


	public override void Show() {
		if (animator != null)
		{
			animator.SetTrigger("Enter");
		}
	
		// The context bar stays disabled while the menu is open; TransitionComplete enables it
		// again.
		UIManager.Instance.hud.contextbar_.Disable();
	}

	#region Utilities
	/// <summary>
	/// Items of the same type compare by name, or by sorted gene count (fewest first) for monsters.
	/// Items of different types compare by sortOrder. If either type is missing from the table,
	/// false sorts before true, so the unlisted type comes first.
	/// </summary>
	private int UnlockSort(EntityStatic a, EntityStatic b)
	{
		if (a.getType() == b.getType())
		{
			if (a.getType() == EntityType.MONSTER)
			{
				return (a as MonsterStatic).getSortedGenes().Count.CompareTo((b as MonsterStatic).getSortedGenes().Count);
			}
			else
			{
				return a.getName().CompareTo(b.getName());
			}
		}
		else
		{
			int sortingA;
			bool keyAPresent = sortOrder.TryGetValue(a.getType(), out sortingA);

			int sortingB;
			bool keyBPresent = sortOrder.TryGetValue(b.getType(), out sortingB);

			if (keyAPresent && keyBPresent)
			{
				return sortingA.CompareTo(sortingB);
			}
			else
			{
				return keyAPresent.CompareTo(keyBPresent);
			}
		}
	}
	#endregion
}
