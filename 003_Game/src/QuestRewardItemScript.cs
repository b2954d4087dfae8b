/*
 * Shows one item reward as its icon and an "x count" label taken from the entity's own count.
 */
using UnityEngine;
using Game;

public class QuestRewardItemScript : MonoBehaviour
{
    public UI2DSprite icon;
    public UILabel label;

    public void Init(InventoryEntity rewardEntity, long rewardQuantity)
    {
        icon.load(rewardEntity.getStaticData().IconRef);
        label.text = "x " + rewardEntity.getCount().ToString();
    }
}
