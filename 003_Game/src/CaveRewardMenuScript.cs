/*
 * Shows the rewards of a cave's craft queue and collects them. Init builds the collect command,
 * applies the best offer found and keeps it for CollectRewards, which rebuilds the command,
 * validates it and then forces the cave to collect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class CaveRewardMenuScript : MenuScript {
	public GameObject caveRewardPrefab;
	public UIScrollView scrollView;
	public UIGrid rewardGrid;
	private UICave caveEntity;
	private Game.Shared.Offer craftQueueCollectOffer;
	
	public void Init (UICave caveEntity) {
		this.caveEntity = caveEntity;
		GameCraftQueueCollect cmd = GameServerState.Instance.craftQueueCollect(caveEntity.InstanceItem);
			
		craftQueueCollectOffer = GameServerState.Instance.findBestOffer(cmd, false);
		GameServerState.Instance.applyOffer(cmd, craftQueueCollectOffer);

		System.Collections.Generic.IList<InventoryEntity> commandReward = GameServerState.Instance.commandReward(cmd);

		foreach(InventoryEntity reward in commandReward)
		{
			// XP rewards are left out of the list on purpose.
			if (reward.getDatabaseID() != GameServerStateBase.XPID())
			{	
				GameObject obj = NGUITools.AddChild(rewardGrid.gameObject, caveRewardPrefab);
				obj.GetComponent<UIDragScrollView>().scrollView = scrollView;
				obj.GetComponent<CaveCollectRewardScript>().Init(reward);
			}
		}

		// The reward list is passed back through ReturnInventoryEntityList and isn't read after
		// this call.
		GameServerState.ReturnInventoryEntityList(commandReward, true);
		rewardGrid.Reposition();
		scrollView.ResetPosition();

		float widthDiff = rewardGrid.GetChildList().Count * rewardGrid.cellWidth;
		// When the rewards are wider than the panel, for example 5 cells of 120 (600) against a
		// 500-wide panel, the content is pivoted left so the first reward starts at the left edge.
		if (widthDiff > scrollView.panel.width)
		{
			scrollView.contentPivot = UIWidget.Pivot.Left;
			scrollView.ResetPosition();
		}
	}

	public void CollectRewards ()
	{
		GameCraftQueueCollect cmd = GameServerState.Instance.craftQueueCollect(caveEntity.InstanceItem);

		// Reuses the offer from Init and only searches for a new one if none was stored.
		if (craftQueueCollectOffer == null)
		{			
			craftQueueCollectOffer = GameServerState.Instance.findBestOffer(cmd, false);
		}
		GameServerState.Instance.applyOffer(cmd, craftQueueCollectOffer);

		if (GameServerState.Instance.isValidCommand(cmd, false))
		{
			caveEntity.ForceCollectRewards();
			UIManager.Instance.PopMenu();
		}
	}

	public override void Pop()
	{
		base.Pop();
		caveEntity.GridObj.GridChunk.Owner.DeselectEntity();
	}
}
