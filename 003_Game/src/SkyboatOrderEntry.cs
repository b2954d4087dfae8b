/*
 * Drives one row of the skyboat order list. Init builds the command that would fill the order, or,
 * when visiting a market that holds a help request for this order, the command to help that
 * friend. It then fills the reward grid, hooks the sprite's drop event and calls UpdateStatus.
 * UpdateStatus refreshes the requirement display, syncs the help-request flag, collects pending
 * help, and marks the row complete or disabled. A HUD subscription made in Awake reruns
 * UpdateStatus whenever an item the order costs changes, and OnDestroy removes it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Singleton;
using UnityCommon.Util;
using UnityEngine;
using Market;

public class SkyboatOrderEntry : MonoBehaviour
{
	public delegate void OrderDroppedDelegate( SkyboatOrderEntry sender );
	public event OrderDroppedDelegate OrderDropped;

	public delegate void OrderHelpAcceptedDelegate();
	public event OrderHelpAcceptedDelegate OrderHelpAccepted;

	public GameObject skyboatOrderRewardPrefab;
	public UIGrid rewardGrid;
	public UIButton requestHelpButton;
	public UIWidget requestHelpWidget;
	public UI2DSprite itemSprite;
	public UI2DSprite backingSprite;
	public UILabel itemName;
	public UILabel orderRequirementsTotal;
	public UILabel orderRequirementsOwned;
	public UILabel completedBy;

	[SerializeField]
	public Color incompleteBackingColor;
	[SerializeField]
	public Color completeBackingColor;
	[SerializeField]
	public Color helpRequestedBackingColor;

	private DraggableUIElement draggableUIElement;
	private Quest order;
	private ServerCommand orderCompleteCommand;
	private Game.EntityStatic entityStatic;
	/// <summary>
	/// Returns the command built in Init; it is null until Init has run.
	/// </summary>
	public Game.Shared.Command.ServerCommand getCommand() { return orderCompleteCommand; }

	public Quest Order { get { return order; } }
	public Game.EntityStatic EntityStatic { get { return entityStatic; } }
	public bool RequestingHelp { get { return requestingHelp; } }
	private bool requestingHelp;
	private bool complete;
	/// <summary>
	/// This field hides the inherited Behaviour.enabled, so SetEnabled changes dimming and the
	/// collider but not whether Unity runs this component.
	/// </summary>
	private bool enabled = true;

	public DraggableUIElement DraggableUIElement { get { return draggableUIElement; } }

	private void Awake()
	{
		// The HUD subscription made here is removed in OnDestroy; without that, the HUD would keep
		// calling into a destroyed row.
		this.draggableUIElement = itemSprite.GetComponent<DraggableUIElement>();

		UIManager.Instance.hud.ItemQuantityModified += hud_ItemQuantityModified;
	}

	public void Init( Quest order )
	{
		this.order = order;

		// we need to do something else if visiting for boat help feature
		if ( GameServerState.Instance.isVisiting() )
		{
			PlayerMarket playerMarket = GameServerState.Instance.getLastViewedMarket();
			// already being helped?
			if ( playerMarket.boatRequests.ContainsKey( order.getStaticQuest().getDatabaseID() ) )
			{
				// The command is built from the friend's request entry stored under this quest's
				// database ID.
				orderCompleteCommand = GameServerState.Instance.orderHelpFriend( playerMarket, playerMarket.boatRequests[ order.getStaticQuest().getDatabaseID() ] );
				GameServerState.Instance.applyOffer( orderCompleteCommand, GameServerState.Instance.findBestOffer( orderCompleteCommand ) );
			}
			else // allow helping
			{
				ServerCommand command = GameServerState.Instance.orderComplete( order );
				GameServerState.Instance.applyOffer( command, GameServerState.Instance.findBestOffer( command ) );
				orderCompleteCommand = command;
			}
		}
		else // regular ordering
		{

			// Every branch applies the best offer to the command before storing it, and later cost
			// lookups read the stored command.
			ServerCommand command = GameServerState.Instance.orderComplete( order );
			GameServerState.Instance.applyOffer( command, GameServerState.Instance.findBestOffer( command ) );
			orderCompleteCommand = command;
		}

		// NGUITools.Destroy detaches each child immediately, so childCount drops and the loop ends
		// once the grid is empty.
		while ( rewardGrid.transform.childCount > 0 )
		{
			NGUITools.Destroy( rewardGrid.transform.GetChild( 0 ).gameObject );
		}
			
		for( int i=0; i<order.data.rewards.Count; ++i ) {
			InventoryEntity r = order.data.rewards[i];
			GameObject new_widget = NGUITools.AddChild( rewardGrid.gameObject, skyboatOrderRewardPrefab );
			UILabel quantity = new_widget.GetComponentInChildren<UILabel>();
			if ( quantity != null )
			{
				// A reward of 3 shows as +3. Prefab parts that lack a label or sprite are skipped.
				quantity.text = string.Format( "+{0}", r.getCount().ToString() );
				FontProperties.ApplyProperties( r.getStaticData().fontProperties, quantity );
			}

			UI2DSprite sprite = new_widget.GetComponentInChildren<UI2DSprite>();
			if ( sprite != null )
			{
				sprite.load ( r.getStaticData().IconRef );
			}
		}

		// Init removes the handler before adding it, so repeated calls fire OrderDropped only
		// once.
		draggableUIElement.ElementDropped -= new EventHandler( draggableUIElement_ElementDropped );
		draggableUIElement.ElementDropped += new EventHandler( draggableUIElement_ElementDropped );

		// UpdateStatus reads orderCompleteCommand, so it has to follow the command setup above.
		UpdateStatus();
		rewardGrid.Reposition();
	}

	public void SetEnabled( bool enabled ) 
	{
		// The guard matters because colors are multiplied, not set, so repeating the same state
		// would compound the change. The field starts true, so a first call with true does
		// nothing.
		if ( this.enabled == enabled )
		{
			return;
		}

		this.enabled = enabled;
		itemSprite.GetComponent<BoxCollider>().enabled = enabled;

		// collect all widgets that need dimming
		List< UIWidget > widgets = new List< UIWidget >( GetComponents< UIWidget >() );
		widgets.AddRange( GetComponentsInChildren< UIWidget >() );
		if ( !widgets.Contains( itemSprite ) )
		{
			widgets.Add( itemSprite );
		}
		
		// Enabling multiplies colors by 2 and disabling by 0.5, so the two undo each other: 0.8
		// becomes 0.4 when disabled and 0.8 again when enabled. Alpha is multiplied by 1 and stays
		// as it was.
		float brightnessModifier = ( enabled ? 2 : 0.5f);
		Color colorModifier = new Color( brightnessModifier, brightnessModifier, brightnessModifier, 1 );
		
		foreach ( UIWidget w in widgets )
		{
			if ( w is UI2DSprite )
			{
				var sprite = w as UI2DSprite;
				sprite.color *= colorModifier;
			}
			
			if ( w is UILabel )
			{
				var label = w as UILabel;
				label.color *= colorModifier;
				label.effectColor *= colorModifier;
			}
		}
	}

	public void SetOrderComplete( bool complete )
	{
		if ( this.complete ==  complete )
		{
			return;
		}

		this.complete = complete;

		backingSprite.color = complete ? completeBackingColor : incompleteBackingColor;

		// The order is replaced by the server's current dynamic quest with the same database ID,
		// so later checks such as IsDone see fresh state.
		order = GameServerState.Instance.getUIDynamicQuest( order.getStaticQuest().getDatabaseID() );

		if ( complete )
		{
			requestHelpButton.gameObject.SetActive( false );
			orderRequirementsOwned.gameObject.SetActive( false );
			orderRequirementsTotal.text = string.Format ( "{0}", SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( "LABEL_SKYBOAT_ORDER_FILLED" ) );
			// Inside this branch complete is true, so the collider is switched off and the filled
			// row stops receiving input.
			itemSprite.GetComponent<BoxCollider>().enabled = !complete;
		}
		else
		{
			// Marking the row incomplete reruns UpdateStatus, which may call back here with true.
			// The stored flag is already false by then, so the guard lets that call through.
			UpdateStatus();
		}
	}

	public void ToggleHelpRequest()
	{
		// The request-help command is validated after the best offer is applied, and nothing
		// executes until the player confirms.
		GameOrderRequestHelp command = GameServerState.Instance.orderRequestHelp( order );
		ServerCommand.ValidationCode result;
		GameServerState.Instance.applyOffer( command, GameServerState.Instance.findBestOffer( command ) );
		result = GameServerState.Instance.commandValidate( command );

		if ( result == ServerCommand.ValidationCode.SUCCESS )
		{
			ConfirmationScript confirmationScript = UIManager.Instance.DisplayConfirmation( SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( "CONFIRMATION_SKYBOAT_ALLOW_HELP" ) ).GetComponent<ConfirmationScript>();
			confirmationScript.SetCallback( delegate ( bool confirmed ) 
			{
				if ( confirmed )
				{
					// The callback captures this command and executes it only on confirmation,
					// then flips requestingHelp, which also drives the button tweens.
					GameServerState.Instance.commandExecute( command );
					SetHelpRequested( !requestingHelp );
				}
			} );

		}
		else if ( result == ServerCommand.ValidationCode.LIMIT_EXCEEDED )
		{
			// LIMIT_EXCEEDED shows a notice with the player's maximum help requests; any other
			// validation result does nothing.
			string notification = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( "NOTIFICATION_SKYBOAT_TOO_MANY_HELP_REQUESTS" );
			notification = Regex.Replace( notification, "{MAX_REQUESTS}", GameServerState.Instance.getStaticData().getPlayerStaticState().airshipMaxHelpRequests.ToString() );

			UIManager.Instance.DisplayNotification( notification );
		}
	}

	public void SetRequestHelpButtonEnabled( bool enabled )
	{
		// The list holds the tweeners under requestHelpWidget plus the one on requestHelpButton.
		// They are played forward only when disabling, and passing true leaves them untouched.
		foreach ( UITweener ut in new List< UITweener >( requestHelpWidget.GetComponentsInChildren< UITweener >() ) { requestHelpButton.GetComponent< UITweener >() } )
		{
			if ( !enabled )
			{				
				ut.PlayForward();
			}
		}
	}

	private void SetHelpRequested( bool requestingHelp )
	{
		this.requestingHelp = requestingHelp;
		SetRequestHelpButtonEnabled( !requestingHelp );
	}

	public void UpdateRequestHelpButton()
	{
		GameOrderRequestHelp command = GameServerState.Instance.orderRequestHelp( order );
		GameServerState.Instance.applyOffer( command, GameServerState.Instance.findBestOffer( command ) );
		ServerCommand.ValidationCode result = GameServerState.Instance.commandValidate( command );
		
		// The button state follows whether a help request would validate right now.
		SetRequestHelpButtonEnabled( result == ServerCommand.ValidationCode.SUCCESS );
	}

	public void UpdateStatus()
	{
		// Order matters here: the requirement display is set first, the help flag is synced from
		// boatRequests next, and only then is pending help collected.
		UpdateRequirementCount();

		if ( GameServerState.Instance.isVisiting() )
		{
			requestHelpButton.gameObject.SetActive( false );
		}

		// already requested help?
		SetHelpRequested( GameServerState.Instance.getLastViewedMarket().boatRequests.ContainsKey( order.getStaticQuest().getDatabaseID() ) );

		// dont do anything else if we just got help for this order
		if ( !CollectHelp() )
		{
			// When no help was collected, a done quest or an assist record marks the row complete.
			// For a visitor, rows without a help request are dimmed and stop taking input.
			if ( order.IsDone || GameServerState.Instance.getLastViewedMarket().boatAssists.ContainsKey( order.getStaticQuest().getDatabaseID() ) )
			{
				SetOrderComplete( true );
			}
			else if ( !this.requestingHelp && GameServerState.Instance.isVisiting() )
			{
				SetEnabled( false );
			}
		}
	}

	private bool CollectHelp()
	{
		// Help counts as collected only when the collect-help command validates; any other result
		// returns false and changes nothing.
		GameOrderCollectHelp command = GameServerState.Instance.orderCollectHelp( order );
		GameServerState.Instance.applyOffer( command, GameServerState.Instance.findBestOffer( command ) );
		ServerCommand.ValidationCode result = GameServerState.Instance.commandValidate( command );

		// only count this as chest help if we can help
		if ( result == ServerCommand.ValidationCode.SUCCESS )
		{
			// Reward and cost lists are read before the command executes and passed to the HUD
			// afterwards. results goes to ReturnInventoryEntityList after the HUD call and is not
			// used again.
			IList<InventoryEntity> results = GameServerState.Instance.commandReward( command );
			List<InventoryEntity> costs = GameServerState.Instance.commandCost( command );

			GameServerState.Instance.commandExecute( command );

			if ( results != null )
			{
				UIManager.Instance.hud.ItemGained( gameObject, results );
			}
			GameServerState.ReturnInventoryEntityList( results, true );
			
			if ( costs != null )
			{
				UIManager.Instance.hud.ItemRemoved( costs );
			}

			// The row is marked complete before OrderHelpAccepted fires, and the true result makes
			// UpdateStatus skip its own completion checks.
			SetOrderComplete( true );

			if ( OrderHelpAccepted != null )
			{
				OrderHelpAccepted();
			}

			return true;
		}

		return false;
	}

	private void draggableUIElement_ElementDropped ( object sender, EventArgs args )
	{
		if ( OrderDropped != null )
		{
			OrderDropped( this );
		}
	}

	private void hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
	{
		// Before Init there is no command to compare against, so changes are ignored.
		if ( orderCompleteCommand == null )
		{
			return;
		}

		// check to see if any are contained in the order we are completing
		List< InventoryEntity > orderCosts = GameServerState.Instance.commandCost( orderCompleteCommand );
		if ( orderCosts == null )
		{
			return;
		}

		// These are the database IDs of everything the order costs. If any modified HUD item
		// matches, e.g. a change to ID 12 when the order costs ID 12, the status is refreshed once
		// and the scan stops.
		List<int> dbIds = new List<int>();
		for ( int i = 0; i < orderCosts.Count; i++ )
		{
			dbIds.Add( orderCosts[i].getDatabaseID() );
		}
		
		for ( int i = 0; i < args.inventoryEntities.Length; i++ )
		{
			if ( dbIds.Contains( args.inventoryEntities[i].getDatabaseID() ) )
			{
				UpdateStatus();
				return;
			}
		}
	}

	private void UpdateRequirementCount()
	{
		// When the command has no player cost list, the displayed item comes from the first goal's
		// value used as an item ID.
		List<InventoryEntity> playerItems = null;

		playerItems = GameServerState.Instance.commandCostUIPlayer( orderCompleteCommand );

		if ( playerItems == null )
		{
			entityStatic = GameServerState.Instance.getStaticData().getItemByID( (int) order.data.goals.get(0).value );
		}
		else
		{
			entityStatic = playerItems[0].getStaticData();
		}

		if ( entityStatic != null )
		{
			itemName.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( entityStatic.getName() );
			itemSprite.load( entityStatic.IconRef );
		}

		PlayerMarket market = GameServerState.Instance.getLastViewedMarket();

		// if we have been helped for this
		if ( market.boatAssists.ContainsKey( order.getStaticQuest().getDatabaseID() ) )
		{
			// only do this if we didnt catch it the first time
			if ( entityStatic == null )
			{
				entityStatic = playerItems[0].getStaticData();
			}

			// An assisted order shows who helped, falling back to the new-player label when the
			// helper's name is empty, and hides the total label. The method returns before the
			// owned counts below.
			MarketSoldData helpData = market.boatAssists[ order.getStaticQuest().getDatabaseID() ];

			itemName.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString( entityStatic.getName() );
			itemSprite.load( entityStatic.IconRef );

			SetOrderComplete( true );
			orderRequirementsTotal.gameObject.SetActive( false );
			completedBy.enabled = true;
			completedBy.text = Regex.Replace( SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( "LABEL_SKYBOAT_COMPLETED_BY" ), "{USER}", string.IsNullOrEmpty( market.boatAssists[order.getStaticQuest().getDatabaseID()].playerName) ? SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( "LABEL_NEW_PLAYER" ) : market.boatAssists[order.getStaticQuest().getDatabaseID()].playerName );

			return;
		}
		else
		{
			// Without an assist record, the total label returns and the helper line is hidden,
			// undoing an earlier assisted display.
			orderRequirementsTotal.gameObject.SetActive( true );
			completedBy.enabled = false;
		}

		if ( playerItems == null )
		{
			return;
		}

		// Each cost entry overwrites the same sprite, name and labels, so with several entries the
		// last one is what shows. A done quest stops after the first entry's item is shown.
		for( int i=0; i<playerItems.Count; i++ ) {
			// This is the resource I want to check
			EntityStatic costStaticState = playerItems[i].getStaticData();

			entityStatic = costStaticState;
			itemSprite.GetComponent<EntityStaticRepresentation>().EntityStatic = costStaticState;
			itemSprite.load( costStaticState.IconRef );
			itemName.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ( costStaticState.getName() );

			if ( order.IsDone )
			{
				return;
			}

			// This is how much the player has
			long owned = GameServerState.Instance.getActivePlayer().getInventory().count( costStaticState.getDatabaseID() );

			// And how much this slot needs
			long totalCost = playerItems[i].getCount();

			// If you have the item, don't display this string			
			if ( owned >= totalCost ) {
				// Owning 6 of 5 shows 6/5 in the total label and hides the owned label. Owning 3
				// of 5 shows 3 in the separate owned label and /5 in the total.
				orderRequirementsOwned.gameObject.SetActive( false );
				orderRequirementsTotal.text = string.Format( "{0}/{1}", owned.ToString(), totalCost.ToString() );
			} else {
				orderRequirementsOwned.gameObject.SetActive( true );
				orderRequirementsOwned.text = owned.ToString();
				orderRequirementsTotal.text = string.Format( "/{0}", totalCost.ToString() );
			}
		}
	}

	void OnDestroy()
	{
		// This removes the handler added in Awake.
		UIManager.Instance.hud.ItemQuantityModified -= hud_ItemQuantityModified;

		if ( itemSprite.gameObject != null )
		{
			Destroy( itemSprite.gameObject );
		}
	}

}
