/*
 * Walks the player through buying the tutorial's monster from the store. While the monster
 * category is active, the matching entry is found, every other entry is locked, and a repeating
 * demonstration points at it; any other category points a notification at the monster tab instead.
 * Dragging the entry locks the grid and waits for the menu to pop. Then a moving entity leads to a
 * placement prompt on the context bar, and a confirmed placement waits for the monster to spawn
 * before stepping forward. `bladeEntry` and `demonstrationCoroutine` are shared across these
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialStoreMonster : TutorialBase
{
	/// <summary>
	/// Entry whose database ID matches the first tutorial entity, set by `FindEntity`; the
	/// demonstration loop runs only while it is non-null.
	/// </summary>
	private BladeEntryGameEntity bladeEntry;

	private BladeMenuScript bladeMenu;

	/// <summary>
	/// Handle to the running `UpdateDemonstration` loop, stopped before any restart so that only
	/// one loop drives the demonstration.
	/// </summary>
	private Coroutine demonstrationCoroutine;

	public override void Init()
	{
		base.Init();
		menu.OpenBannerWindow();
		bladeMenu = UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>();
		bladeMenu.bladeInfoScreen.HideBuyButton();
		// Category switches drive the rest of the flow; this subscription is removed in
		// `Instance_MenuPopped` once placement starts.
		bladeMenu.CategoryChanged += UpdateActiveStoreCategory;
	}

	private void OnDestroy()
	{
		if (demonstrationCoroutine != null)
		{
			StopCoroutine(demonstrationCoroutine);
			demonstrationCoroutine = null;
		}
	}

	private void UpdateActiveStoreCategory()
	{
		if (bladeMenu.ActiveCategory == global::Game.Shared.EntityType.MONSTER)
		{
			DestroyNotification();
			FindEntity();
		}
		else
		{
			// Leaving the monster category stops the loop and hides its pointer, then locks every
			// entry so that the monster tab is the only way forward.
			if (demonstrationCoroutine != null)
			{
				StopCoroutine(demonstrationCoroutine);
				demonstrationCoroutine = null;
			}
			DestroyDemonstration();
			ActivateHUDNotification(base.menu.hudNotificationRoot, bladeMenu.monsterTab.gameObject, new Vector4(-2f, -25f, -115f, -131f), true, TutorialBase.NotificationDirection.DIRECTION_UP);
			LockAllEntries(true);
		}
	}

	private void LockAllEntries(bool locked)
	{
		List<Transform> childList = bladeMenu.table.GetChildList();
		for (int i = 0; i < childList.Count; i++)
		{
			BladeEntryGameEntity component = childList[i].gameObject.GetComponent<BladeEntryGameEntity>();
			if (component != null)
			{
				component.SetLocked(locked);
			}
		}
	}

	private GameObject FindEntity()
	{
		List<Transform> childList = bladeMenu.table.GetChildList();
		for (int i = 0; i < childList.Count; i++)
		{
			BladeEntryGameEntity component = childList[i].gameObject.GetComponent<BladeEntryGameEntity>();
			if (!(component != null))
			{
				continue;
			}
			// Entries match by database ID; any entry that does not match is locked.
			if (component.EntityStatic.getDatabaseID() == data.TutorialEntityStatic[0].getDatabaseID())
			{
				bladeEntry = component;
				// Handlers are removed before being added because this method runs again after
				// every drop, which would otherwise subscribe them twice.
				bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDragged -= TutorialStoreIntro_ElementDragged;
				bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDragged += TutorialStoreIntro_ElementDragged;
				bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDropped -= TutorialStoreIntro_ElementDropped;
				bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDropped += TutorialStoreIntro_ElementDropped;
				bladeEntry.ShowInfo = false;
				if (demonstrationCoroutine != null)
				{
					StopCoroutine(demonstrationCoroutine);
				}
				demonstrationCoroutine = StartCoroutine(UpdateDemonstration());
			}
			else
			{
				component.SetLocked(true);
			}
		}
		// The return value is always null; callers use the method only for its side effects.
		return null;
	}

	/// <summary>
	/// A drop without the menu popping disables menu exit again and removes the pop listener.
	/// `FindEntity` then re-arms the drop handler and restarts the demonstration.
	/// </summary>
	private void TutorialStoreIntro_ElementDropped(object sender, EventArgs e)
	{
		EnableMenuExit(bladeMenu, null, false);
		UIManager.Instance.MenuPopped -= Instance_MenuPopped;
		bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDropped -= TutorialStoreIntro_ElementDropped;
		FindEntity();
	}

	/// <summary>
	/// After one second, and then every 1.35 seconds, the demonstration is hidden if the sprite's
	/// screen y falls outside 0 to `Screen.height`. Otherwise it is created when `action` is false,
	/// or else moved to the sprite's current position.
	/// </summary>
	private IEnumerator UpdateDemonstration()
	{
		yield return new WaitForSeconds(1f);
		while (bladeEntry != null)
		{
			Vector3 screenPosition2 = UICamera.mainCamera.WorldToScreenPoint(bladeEntry.objectSprite.transform.position);
			if (screenPosition2.y > (float)Screen.height || screenPosition2.y < 0f)
			{
				DestroyDemonstration();
			}
			else if (!action)
			{
				ActivateDemonstration(UIManager.Instance.hud.UIWorldElementRoot, bladeEntry.objectSprite.gameObject.transform.position, Vector3.zero, true);
			}
			else
			{
				UpdateDemonstrationSource(bladeEntry.objectSprite.gameObject.transform.position);
			}
			yield return new WaitForSeconds(1.35f);
		}
		DestroyDemonstration();
	}

	/// <summary>
	/// On the first drag, menu exit is allowed, the grid is locked and the loop is stopped. The
	/// drag handler then removes itself so that this runs only once.
	/// </summary>
	private void TutorialStoreIntro_ElementDragged(DraggableUIElement.ElementDraggedArgs e)
	{
		if (bladeEntry != null)
		{
			EnableMenuExit(bladeMenu, null, true);
			LockGrid();
			if (demonstrationCoroutine != null)
			{
				StopCoroutine(demonstrationCoroutine);
				demonstrationCoroutine = null;
			}
			bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDragged -= TutorialStoreIntro_ElementDragged;
			UIManager.Instance.MenuPopped -= Instance_MenuPopped;
			UIManager.Instance.MenuPopped += Instance_MenuPopped;
		}
	}

	private void Instance_MenuPopped()
	{
		UIManager.Instance.MenuPopped -= Instance_MenuPopped;
		bladeEntry.objectSprite.GetComponent<DraggableUIElement>().ElementDropped -= TutorialStoreIntro_ElementDropped;
		// A non-null `MovingEntity` means the monster left the menu for placement; otherwise the
		// tutorial steps back.
		if (islandGrid.MovingEntity != null)
		{
			UnlockGrid();
			DestroyDemonstration();
			bladeMenu.CategoryChanged -= UpdateActiveStoreCategory;
			UIManager.Instance.hud.contextbar_.Enable();
			menu.CloseBannerWindow();
			ActivateHUDNotification(menu.hudNotificationRoot, UIManager.Instance.hud.contextbar_.gameObject, new Vector4(190f, -165f, 170f, 135f), true, TutorialBase.NotificationDirection.DIRECTION_DOWN);
			Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
			grid.ObjectPlacementSubmission += grid_ObjectPlacementSubmission;
		}
		else
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_BACK);
		}
	}

	/// <summary>
	/// The handler unsubscribes itself so that each placement submission is handled once; a
	/// cancelled placement steps back.
	/// </summary>
	private void grid_ObjectPlacementSubmission(Grid.ObjectPlacementArgs e)
	{
		Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
		grid.ObjectPlacementSubmission -= grid_ObjectPlacementSubmission;
		if (e.Confirmed)
		{
			StartCoroutine(WaitForMonsterToSpawn());
		}
		else
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_BACK);
		}
	}

	/// <summary>
	/// Polls every 0.5 seconds until the UI entity exists, then until its animations load,
	/// disabling the context bar on each poll. Only after that does it focus the camera, re-enable
	/// the bar and step forward.
	/// </summary>
	private IEnumerator WaitForMonsterToSpawn()
	{
		UIManager.Instance.hud.contextbar_.expandBtn_.gameObject.SetActive(false);
		LockGrid();
		UIGameEntity ge = FindUIGameEntity(data.TutorialEntityStatic[0]);
		while (ge == null)
		{
			ge = FindUIGameEntity(data.TutorialEntityStatic[0]);
			yield return new WaitForSeconds(0.5f);
		}
		while (!ge.AnimationsLoaded)
		{
			UIManager.Instance.hud.contextbar_.Disable();
			yield return new WaitForSeconds(0.5f);
		}
		Camera.main.GetComponent<CameraScroller>().FocusOn(ge, ge.CameraCenterOffset);
		UIManager.Instance.hud.contextbar_.Enable();
		CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
	}
}
