/*
 * Shows one collected reward: the item's icon, its count prefixed with x (a count of 5 reads "x5")
 * and its localized name.
 */
using UnityEngine;
using UnityCommon.Singleton;
using Game;
using Game.Shared;

public class CaveCollectRewardScript : MonoBehaviour {

    public UI2DSprite itemSprite;
    public UILabel amountLabel;
    public UILabel itemNameLabel;
    
    public void Init(InventoryEntity reward) {
        itemSprite.load(reward.getStaticData().IconRef);
        amountLabel.text = "x" + reward.getCount();
        itemNameLabel.text = SOLVEDEXLocalization.Instance.getString(reward.getStaticData().getName());
    }
}
