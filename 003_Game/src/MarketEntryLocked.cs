/*
 * Shows one locked market slot; when made purchasable, it builds an unlock command with the best
 * offer applied and shows that command's cost, and Purchase passes the command out through
 * BuyButtonPressed.
 */
using Game.Shared.Command;
using UnityCommon;
using UnityEngine;
using Game;
using Market;

public class MarketEntryLocked : MonoBehaviour 
{
	public UIButton buyButton;
	public UI2DSprite costItemSprite;
	public UILabel costLabel;

	public int SlotIndex { get; private set; }

	public delegate void BuyButtonPressedDelegate(GameMarketUnlockSlot unlockCommand);
	public event BuyButtonPressedDelegate BuyButtonPressed;

    private GameMarketUnlockSlot unlockCommand;

	public void Init(bool purchasable, PlayerMarket market, int slotIndex)
	{
		SlotIndex = slotIndex;
		SetPurchasable(purchasable, market);
	}

	public void SetPurchasable(bool purchasable, PlayerMarket market)
	{
		buyButton.gameObject.SetActive(purchasable);

		if (purchasable)
		{
            unlockCommand = GameServerState.Instance.marketUnlockSlot();
            GameServerState.Instance.applyOffer(unlockCommand, GameServerState.Instance.findBestOffer(unlockCommand));


            var items = GameServerState.Instance.commandCost(unlockCommand);

			// Only a cost of one item can be shown, so any other count recurses with false, which
			// hides the button and clears the command.
			if (items.Count == 1)
			{
				costItemSprite.load(items[0].getStaticData().IconRef);
				costLabel.text = items[0].getCount().ToString();
			}
			else
			{
				SetPurchasable(false, market);
			}
		}
		else
		{
            unlockCommand = null;
		}
	}

	/// <summary>
	/// Sends null when the slot is not purchasable.
	/// </summary>
	public void Purchase()
	{
		if (BuyButtonPressed != null)
		{
			BuyButtonPressed(unlockCommand);
		}
	}
}
