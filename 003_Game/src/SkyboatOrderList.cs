/*
 * Fills a grid with one entry per goal of a skyboat order. DisplayOrder validates a market-visit
 * command with the best offer applied, clears the grid, shows a spinner and executes the command.
 * The one-shot MarketUpdated handler then starts a coroutine that builds the entries over several
 * frames, shows them together, sorts them and raises OrderLoaded. Entry events are passed on as
 * OrderDropped and OrderHelpAccepted. ClearList or a new DisplayOrder stops any population still
 * running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class SkyboatOrderList : MonoBehaviour
{
	// unity inspector fields
	public GameObject skyboardOrderEntryPrefab;
	public UIGrid grid;
	public UIWidget loadingSpinner;

	private Quest activeOrder;

	public delegate void OrderDroppedDelegate(SkyboatOrderEntry sender);
	public event OrderDroppedDelegate OrderDropped;

	public delegate void OrderHelpAcceptedDelegate();
	public event OrderHelpAcceptedDelegate OrderHelpAccepted;

	public delegate void OrderLoadedDelegate();
	public event OrderLoadedDelegate OrderLoaded;

	private Coroutine activePopulateCo;

	public void DisplayOrder(Quest order)
	{
		activeOrder = order;
		ServerCommand command = GameServerState.Instance.visitMarket(GameServerState.Instance.getUIUserId());
		GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));

		ServerCommand.ValidationCode result = GameServerState.Instance.commandValidate(command);
		// If validation fails nothing changes: the old entries stay and no market update is
		// awaited.
		if (result == ServerCommand.ValidationCode.OK)
		{
			if (activePopulateCo != null)
			{
				StopCoroutine(activePopulateCo);
				activePopulateCo = null;
			}

			while (grid.transform.childCount > 0)
			{
				NGUITools.Destroy(grid.transform.GetChild(0));
			}

			loadingSpinner.gameObject.SetActive(true);
			// The handler is attached before the command runs and removes itself on the first
			// market update.
			GameServerState.Instance.marketupdated += MarketUpdated;
			GameServerState.Instance.commandExecute(command);
		}
	}

	public void RefreshGrid()
	{
		grid.Reposition();
	}

	void MarketUpdated(object sender, System.EventArgs args)
	{
		GameServerState.Instance.marketupdated -= MarketUpdated;

		if (activePopulateCo != null)
		{
			StopCoroutine(activePopulateCo);
		}

		activePopulateCo = StartCoroutine(DisplayOrderCo());
	}

	IEnumerator DisplayOrderCo()
	{
		grid.animateSmoothly = false;

		// Parse Quest Ids
		List<long> questIds = new List<long>();
		// Each goal's value is used as a quest id and looked up below as a dynamic quest.
		for(int i = 0; i < activeOrder.data.goals.Count; i++)
		{
			questIds.Add(activeOrder.data.goals.get(i).value);
		}

		System.DateTime startTime = System.DateTime.Now;
		for (int i = 0; i < questIds.Count; i++)
		{
			GameObject go = NGUITools.AddChild(grid.gameObject, skyboardOrderEntryPrefab);
			Quest dynamicQuest = GameServerState.Instance.getUIDynamicQuest((int)questIds[i]);

			SkyboatOrderEntry entry = go.GetComponent<SkyboatOrderEntry>();
			entry.OrderDropped += entry_OrderDropped;
			entry.OrderHelpAccepted += entry_OrderHelpAccepted;
			entry.Init(dynamicQuest);

			// Re-positioning draggable items outside of gridRoot, so they don't get clipped
			DraggableUIElement draggable = entry.itemSprite.GetComponent<DraggableUIElement>();
			draggable.reparentTarget = UIManager.Instance.frontPopupRoot.transform;

			// Hide it, to avoid a pop-in artifact
			entry.gameObject.SetActive(false);
			// Building is spread over frames, yielding once about 16 ms have passed in a frame.
			// The entry that crosses the limit is still finished first.
			if ((DateTime.Now - startTime).TotalMilliseconds >= 16d)
			{
				yield return null;
				startTime = DateTime.Now;
			}
		}
		
		// Entries are enabled all at once after one more frame, and only then is the grid sorted
		// and laid out.
		yield return null;

		for (int i = 0; i < grid.transform.childCount; i++)
		{
			grid.transform.GetChild(i).gameObject.SetActive(true);
		}

		grid.onCustomSort += OrderSort;
		grid.Reposition();

		loadingSpinner.gameObject.SetActive(false);

		if(OrderLoaded != null)
		{
			OrderLoaded();
		}

		grid.animateSmoothly = true;
		yield return null;
	}

	public void ClearList()
	{
		if (activePopulateCo != null)
		{
			StopCoroutine(activePopulateCo);
			activePopulateCo = null;
		}

		// Walks from the last child, so removing children does not shift the indices still to be
		// visited.
		for(int i = grid.transform.childCount - 1; i >= 0; i--)
		{
			SkyboatOrderEntry entry = grid.transform.GetChild(i).GetComponent<SkyboatOrderEntry>();
			entry.OrderDropped -= entry_OrderDropped;
			entry.OrderHelpAccepted -= entry_OrderHelpAccepted;
			NGUITools.Destroy(entry.gameObject);
		}

		grid.Reposition();
	}

	void entry_OrderDropped (SkyboatOrderEntry sender)
	{
		if(OrderDropped != null)
		{
			OrderDropped(sender);
		}
	}

	void entry_OrderHelpAccepted ()
	{
		if(OrderHelpAccepted != null)
		{
			OrderHelpAccepted();
		}
	}

	/// <summary>
	/// While visiting, entries requesting help come first. When neither or both request help, pairs
	/// where both have an EntityStatic are ordered by its database id, and all other pairs compare
	/// equal. When not visiting, finished orders go last and the rest are ordered by database id;
	/// for example, two open entries with ids 12 and 7 put 7 first.
	/// </summary>
	public static int OrderSort(Transform a, Transform b)
	{
		SkyboatOrderEntry aData = a.GetComponent<SkyboatOrderEntry>();
		SkyboatOrderEntry bData = b.GetComponent<SkyboatOrderEntry>();

		if(GameServerState.Instance.isVisiting())
		{
			if(aData.RequestingHelp && !bData.RequestingHelp)
			{
				return -1;
			}
			else if(bData.RequestingHelp && !aData.RequestingHelp)
			{
				return 1;
			}
			else if(aData.EntityStatic != null && bData.EntityStatic != null)
			{
				// these checks are needed to avoid sorting when exiting out of the map
			}
			else
			{
				return 0;
			}
		}
		else
		{
			if(aData == null || bData == null)
			{
				return 0;
			}
			else if(aData.Order.IsDone && !bData.Order.IsDone)
			{
				return 1;
			}
			else if(bData.Order.IsDone && !aData.Order.IsDone)
			{
				return -1;
			}
		}

		return aData.EntityStatic.getDatabaseID().CompareTo(bData.EntityStatic.getDatabaseID());
	}

	void OnDestroy()
	{
		// Removes the market handler in case the list is destroyed while it is still waiting for
		// an update.
		GameServerState.Instance.marketupdated -= MarketUpdated;
	}
}
