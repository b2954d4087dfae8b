/*
 * Runs the castle structure. It opens the castle menu, chooses the idle or active context from the
 * crafting queue and shows bed counts as the upgrade stat. After an upgrade it submits a favorites
 * refresh command. Animation is refreshed after Start and after collecting. The vertical position
 * is re-derived whenever the animation changes. While the castle menu is up, the progress bar gets
 * a reason not to fade.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityCommon.Anim2D;

//--------------------------------------------------------------------------------
public class UICastle : UIStructure
//--------------------------------------------------------------------------------
{
	[ShowInInspector]
	public GameObject craftingCompleteNotificationPrefab;

	//--------------------------------------------------------------------------------
	protected override void Start()
	//--------------------------------------------------------------------------------
	{
		base.Start();
		// Refreshes the animation once base setup has run.
		UpdateActiveAnimation(null);
	}

	//--------------------------------------------------------------------------------
	protected override void CollectRewards()
	//--------------------------------------------------------------------------------
	{
		base.CollectRewards();
		// Collecting can change what the castle shows, so the animation is refreshed afterwards.
		UpdateActiveAnimation(null);
	}

	//--------------------------------------------------------------------------------
	protected override void DisplayMenu()
	//--------------------------------------------------------------------------------
	{
		activeMenu = UIManager.Instance.PushMenu("menu_castle", null);
		
		CastleMenuScript scrp = activeMenu.GetComponent<CastleMenuScript>();

		scrp.target = this;
		scrp.Init();
	}

	//--------------------------------------------------------------------------------
	public override GameObject CreateNotificationObject()
	//--------------------------------------------------------------------------------
	{
		GameObject ntflo = GameObject.Instantiate( craftingCompleteNotificationPrefab );
		NotificationIcon ni = ntflo.GetComponent<NotificationIcon>( );
		ni.Init( this );
		ReparentNotifiation( ntflo );
		RegisterNotification( ni );

		return ntflo;
	}

	//--------------------------------------------------------------------------------
	protected override Game.ContextStatic SelectedContext()
	//--------------------------------------------------------------------------------
	{
		Game.CraftingProgress progress;
		bool display_progress = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		// The idle context when the queue is empty, the active context otherwise.
		return progress.queued == 0 ? selectedContext : activeContext;
	}

	//--------------------------------------------------------------------------------
	protected override string GetUpgradeStat()
	//--------------------------------------------------------------------------------
	{
		Game.Shared.XPTable baseTable = Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getCastleBeds();
		// Shows bed counts for the current and next level from the castle beds table. For example,
		// 3 and 4 give "3 -> 4".
		int val1 = baseTable.tableInt(InstanceItem.getLevel());
		int val2 = baseTable.tableInt(InstanceItem.getLevel() + 1);
		return val1.ToString() + " -> " + val2.ToString();
	}
	
	//--------------------------------------------------------------------------------
	protected override void OnAnimChange( AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata )
	//--------------------------------------------------------------------------------
	{
		// Only Y is recomputed with GetLocalPosY; X and Z are kept.
		transform.localPosition = new Vector3( transform.localPosition.x, GetLocalPosY(), transform.localPosition.z );
	}

	//--------------------------------------------------------------------------------
	public override void OnUpgrade()
	//--------------------------------------------------------------------------------
	{		
		base.OnUpgrade();

		// The refresh runs after the base upgrade and executes only when validation returns OK;
		// any other code is dropped silently.
		Game.Shared.Command.GameEntityRefreshFavorite refreshCommand = Game.GameServerState.Instance.refreshFavorites(0);
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(refreshCommand);
        Game.GameServerState.Instance.applyOffer(refreshCommand, offer);
        Game.Shared.Command.ServerCommand.ValidationCode command_valid = Game.GameServerState.Instance.commandValidate(refreshCommand);
        if (command_valid == Game.Shared.Command.ServerCommand.ValidationCode.OK)
        {
			Game.GameServerState.Instance.commandExecute(refreshCommand);
		}
	}

	//--------------------------------------------------------------------------------
	protected override void UpdateCraftingProgress(bool hasQueue, Game.CraftingProgress progress)
	//--------------------------------------------------------------------------------
	{
		base.UpdateCraftingProgress(hasQueue, progress);

		// progressBar may be null. The reason key matches the menu name pushed by DisplayMenu.
		if(progressBar != null)
		{
			progressBar.addReasonNotToFade("menu_castle");
		}
	}
}
