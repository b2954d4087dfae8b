/*
 * Shows the buy price next to the zodiac button. With no active spinner board the attachment is
 * deactivated. Otherwise it moves to the parent widget's top-left offset and, when the board has
 * exactly one prize whose first cost is coins or diamonds, fills in the amount and the currency
 * icon.
 */
using UnityEngine;
using Game;
using Game.Shared;

public class ZodiacBuyAttachment : ContextButtonAttachment {

	public UI2DSprite currencySprite;
	public UILabel currencyLabel;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {

		SpinnerBoardProgress boardProgress = GameServerState.Instance.getActivePlayer().getActiveBoardProgress();
		if(boardProgress != null) {
			gameObject.SetActive(true);

			SpinnerBoardStatic board = boardProgress.getStaticData();


				gameObject.transform.localPosition = new Vector3(-((float)this.transform.parent.GetComponent<UIWidget>().width/2f),((this.transform.parent.GetComponent<UIWidget>().height/2f)),0);

			
			// Boards with any other number of prizes leave the label and sprite untouched.
			if(board.prizes.Count == 1) {
				EntityStatic prize = GameServerState.Instance.getStaticData().getItemByID (board.prizes [0].prizeId);
				if (prize != null) {
					// Uses the first cost entry for the zodiac island's database id.
					InventoryEntity cost = prize.getCost (GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID()) [0];
					if (GameServerState.isCoins (cost) || GameServerState.isDiamonds (cost)) {
						// "N0" adds group separators and no decimals; in an English culture, 12500
						// shows as "12,500".
						currencyLabel.text = cost.getCount ().ToString ("N0");
						currencySprite.load (cost.getStaticData ().IconRef);
						FontProperties.ApplyProperties (cost.getStaticData ().fontProperties, currencyLabel);
					}
				}
			}
		}
		else {
			gameObject.SetActive(false);
		}
    }


}
