/*
 * Runs the listing of one item in one market slot. Init stores the slot and subscribes to the item
 * selector and both quantity sliders, starting with only the instructions visible. Picking an item
 * moves its draggable into the drop widget, sets quantity 1 and a default coin price, bounds the
 * quantity slider, and reveals the sliders and the finish button. Later quantity and cost slider
 * changes update that display. FinishProcess turns the displayed selling and cost items into a
 * sell command, executes it if valid, hides this object and raises ListingComplete.
 */
using System;
using UnityEngine;

public class SellItemProcessManager : MonoBehaviour
{
	public const string SELLING_ENTITY_STATIC_DATA_KEY = "selling_static_data";
	public const string SELLING_ENTITY_COUNT_KEY = "selling_count";
	public const string COST_ENTITY_STATIC_DATA_KEY = "cost_static_data";
	public const string COST_ENTITY_COUNT_KEY = "cost_count";

	public const string SPRITE_NAME_CHECK = "btn_yes";
	public const string SPRITE_NAME_ARROW = "open_shop";

	public delegate void ListingCompleteDelegate( SellItemProcessManager sender );
	public event ListingCompleteDelegate ListingComplete;

	public delegate void CancelItemSellDelegate();
	public event CancelItemSellDelegate CancelItemSell;

	public SellItemMarketItem itemDisplay;
	public MarketEntryUser sellingEntryScript;
	public SellItemItemSelector itemSelector;

	public UIButton finishProcessButton;

	public UIPanel reparentPanel;

	public ItemQuantitySlider itemQuantity;
	public ItemQuantitySlider costQuantity;

	public UIWidget instructionsWidget;
	public UIWidget slidersWidget;

	public UIToggle advertiseInMarket;

	private int stepIndex;
	private int slotIndex;

	private SellItemStep currentStep;
	private SellItemDataContainer sellingData = new SellItemDataContainer();
	
	/// <summary>
	/// SellItemDataContainer is a struct, so this property returns a copy; setting fields on the
	/// returned value leaves sellingData unchanged.
	/// </summary>
	public SellItemDataContainer SellingData { get { return sellingData; } }

	public int SlotIndex { get { return this.slotIndex; } }
	
	public struct SellItemDataContainer
	{
		public Game.EntityStatic sellingEntity;
		public Game.EntityStatic costEntity;
		public int sellingAmount;
		public int costAmount;
	}
	
	/// <summary>
	/// Handlers are attached with += and never removed here, so calling Init more than once on the
	/// same object runs each handler once per call.
	/// </summary>
	public void Init( int slotIndex )
	{
		this.slotIndex = slotIndex;

		itemSelector.Init( itemDisplay.itemDropWidget.gameObject, reparentPanel );
		itemSelector.ItemSelected += new SellItemItemSelector.ItemSelectedDelegate( itemSelector_ItemSelected );
		itemSelector.ItemGrabbed += new SellItemItemSelector.ItemGrabbedDelegate( itemSelector_ItemGrabbed );
		itemSelector.ItemDropped += new SellItemItemSelector.ItemDroppedDelegate( itemSelector_ItemDropped );

		itemQuantity.QuantityChanged += itemQuantity_QuantityChanged;
		costQuantity.QuantityChanged += costQuantity_QuantityChanged;

		instructionsWidget.gameObject.SetActive( true );
		slidersWidget.gameObject.SetActive( false );

		finishProcessButton.gameObject.SetActive( false );
	}

	/// <summary>
	/// Unless the display holds both a selling item and a cost item, this only logs. Once both
	/// exist, the object hides and ListingComplete fires whether or not the command passed
	/// validation.
	/// </summary>
	public void FinishProcess()
	{
		if ( itemDisplay.SellingItem != null && itemDisplay.CostItem != null )
		{
			Game.InventoryEntity sellingItem = itemDisplay.SellingItem;
			Game.InventoryEntity costItem = itemDisplay.CostItem;

			// The advertise toggle picks the last argument: 0 when it is on, -1 when it is off.
			Game.Shared.Command.GameMarketSell command = Game.GameServerState.Instance.marketSell(slotIndex, sellingItem, costItem, advertiseInMarket.value ? 0 : -1);
			Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(command);
			Game.GameServerState.Instance.applyOffer(command, offer);
			if ( Game.GameServerState.Instance.isValidCommand( command ) )
			{
				Game.GameServerState.Instance.commandExecute( command );
				UIManager.Instance.hud.ItemRemoved( sellingItem );
			}			
			

			gameObject.SetActive( false );
			
			if ( ListingComplete != null )
			{
				ListingComplete( this );
			}
		}
		else
		{
			UnityEngine.Debug.Log( "ERROR: Missing listing information." );
		}
	}

	private void itemSelector_ItemSelected( VaultEntryScript entry )
	{
		// Reparenting first puts the tween in the drop widget's local space, so tweening to zero
		// slides the item from where it was to the widget's origin.
		entry.DraggableUIElement.transform.parent = itemDisplay.itemDropWidget.transform;

		var tweenPos = entry.DraggableUIElement.GetComponent<TweenPosition>();
		tweenPos.SetStartToCurrentValue();
		tweenPos.to = Vector3.zero;
		tweenPos.PlayForward();

		if ( itemSelector.SelectedDraggableItem != null )
		{
			itemSelector.SelectedDraggableItem.ReturnToOrigin( false );
		}

		// Each new selection resets the quantity to 1 and the price to the default for one unit,
		// discarding earlier slider choices.
		itemDisplay.SetEntityStatic( entry.EntityStatic );
		itemDisplay.SetQuantity( 1 );

		Game.InventoryEntity cost = new Game.InventoryEntity( Game.Shared.GameServerStateBase.CoinsID(), (long)Game.Shared.Command.GameMarketSell.defaultPrice(entry.EntityStatic.getDatabaseID(), 1) );
		itemDisplay.SetCost( cost );

		if ( !slidersWidget.gameObject.activeSelf )
		{
			instructionsWidget.gameObject.SetActive( false );
			slidersWidget.gameObject.SetActive( true );
		}
		
		// The upper bound is the smaller of the owned count and the market maximum. Owning 7 with
		// a maximum of 5 gives a 1..5 slider, and owning 1 leaves the slider disabled.
		int quantity = Math.Min((int)Game.GameServerState.Instance.getPlayerInventory().count(entry.EntityStatic.getDatabaseID()), Game.Shared.Command.GameMarketSell.maxQuantity());
		
		itemQuantity.Init( 1, quantity );
		// Both sliders return to their start position and are forced to refresh, so the new range
		// and value show at once.
		itemQuantity.slider.value = 0;
		itemQuantity.SetEnabled( quantity > 1 );

		itemQuantity.slider.ForceUpdate();

		costQuantity.slider.value = 0;
		costQuantity.slider.ForceUpdate();	


		finishProcessButton.gameObject.SetActive( true );
		

	}

	private void itemSelector_ItemGrabbed()
	{
		itemDisplay.EnableDropZoneHighlight( true );
	}

	private void itemSelector_ItemDropped()
	{
		itemDisplay.EnableDropZoneHighlight( false );
	}
	
	private void itemQuantity_QuantityChanged(ItemQuantitySlider.QuantityChangedArgs args)
	{
		itemDisplay.SetQuantity ( args.quantity );
		// The cost slider's range is rebuilt from the selling item's count, read after SetQuantity
		// above, giving minimum and maximum coin prices for the chosen amount.
		costQuantity.Init(Game.Shared.Command.GameMarketSell.minPrice( itemDisplay.EntityStatic.getDatabaseID(), (int)itemDisplay.SellingItem.getCount() ), Game.Shared.Command.GameMarketSell.maxPrice(itemDisplay.EntityStatic.getDatabaseID(), (int)itemDisplay.SellingItem.getCount()));
	}
	
	private void costQuantity_QuantityChanged(ItemQuantitySlider.QuantityChangedArgs args)
	{
		// The slider's quantity is used directly as the coin amount of the cost.
		Game.InventoryEntity cost = new Game.InventoryEntity (Game.Shared.GameServerStateBase.CoinsID(), args.quantity);
		itemDisplay.SetCost(cost);
	}
	
}
