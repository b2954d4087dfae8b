/*
 * Builds a quest's reward display from its static reward list. Entries with no static data, or
 * with PortraitStatic data, are skipped. Inventory-visible entries become item rewards under this
 * object; the rest become currency rewards in currencyList. Each currency reward is anchored to
 * the one before it, so they stack downward.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;

public class QuestRewardScript : MonoBehaviour
{
    public GameObject currencyList;

    public GameObject currencyRewardPrefab;
    public GameObject itemRewardPrefab;
    /// <summary>
    /// The previous currency reward, or null before the first; it carries over between
    /// AddRewardItems calls.
    /// </summary>
    GameObject lastCurrencyReward;

    public void AddRewardItems(Quest quest)
    {
        List<InventoryEntity> rewardList = quest.getStaticQuest().rewards;

        foreach (InventoryEntity rewardEntity in rewardList)
        {
            if (rewardEntity.getStaticData() == null) { continue; }
            if (rewardEntity.getStaticData() is PortraitStatic) { continue; }
            if (rewardEntity.getInventoryVisible())
            {
                CreateRewardItem(rewardEntity);
            }
            else
            {
                CreateRewardCurrency(rewardEntity);
            }
        }
    }

    void CreateRewardItem(InventoryEntity rewardEntity)
    {
        GameObject newReward = NGUITools.AddChild(gameObject, itemRewardPrefab);
        QuestRewardItemScript rewardItemScript = newReward.GetComponent<QuestRewardItemScript>();
        rewardItemScript.Init(rewardEntity, rewardEntity.getCount());
    }

    void CreateRewardCurrency(InventoryEntity rewardEntity)
    {
        GameObject newReward = NGUITools.AddChild(currencyList, currencyRewardPrefab);
        QuestRewardCurrencyScript rewardItemScript = newReward.GetComponent<QuestRewardCurrencyScript>();

        // Green gradient by default; coins and diamonds, matched by database ID against the
        // player's static state, get their own colors.
        Color topGradient = new Color(0.98f, 0.96f, 0.04f, 1);
        Color bottomGradient = new Color(0.45f, 0.82f, 0.00f, 1);
        Color effect = new Color(0.01f, 0.29f, 0.06f, 1);

        if (rewardEntity.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins().getDatabaseID())
        {
            topGradient = new Color(1f, 0.90f, 0.08f, 1);
            bottomGradient = new Color(1f, 0.61f, 0.11f, 1);
            effect = new Color(0.34f, 0.01f, 0.01f, 1);
        }
        else if (rewardEntity.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds().getDatabaseID())
        {
            topGradient = new Color(0.07f, 1, 0.99f, 1);
            bottomGradient = new Color(0.12f, 0.78f, 1, 1);
            effect = new Color(0.05f, 0.19f, 0.5f, 1);
        }

        rewardItemScript.Init(rewardEntity, rewardEntity.getCount(), topGradient, bottomGradient, effect);
        // Anchoring happens before lastCurrencyReward moves on, so each reward sits under the one
        // created before it.
        rewardItemScript.AnchorReward(lastCurrencyReward);
        lastCurrencyReward = newReward;
    }
}
