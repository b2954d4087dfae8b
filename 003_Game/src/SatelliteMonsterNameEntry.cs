/*
 * Fills one monster entry in a per-island list with its name, icon, gene badges, purchase cost and
 * sale state, plus a buy button that leads to the store. Init builds an entity-buy command for the
 * monster on the given island, finds and applies the best offer, and reuses that command for the
 * price label and for DisplayOffer. On the zodiac island, a monster that is locked and not owned
 * is shown as unknown with a black icon. SetLocked then greys the entry and hides the cost button
 * when the player's level is too low or the name is hidden. GoToStore relies on Init having set
 * monster and island.
 */
using Game;
using Game.Shared;
using Game.Shared.Command;
using System.Collections.Generic;
using UnityEngine;
using UnityCommon;
using System.Text.RegularExpressions;

public class SatelliteMonsterNameEntry : MonoBehaviour
{
    public UILabel monsterName;

    public UI2DSprite monsterImage;
    public UI2DSprite checkmark;
    public UI2DSprite frame;
    public UI2DSprite backing;
    public UI2DSprite leaf;
    public UI2DSprite checkBG;
    public UI2DSprite checkFG;

    public UIGrid geneGrid;
    public GameObject genePrefab;

    /// <summary>
    /// Cleared by Init only on the zodiac island, for a monster that is neither owned nor unlocked
    /// by the best offer.
    /// </summary>
    public bool showMonsterName;

    public MonsterStatic monster;
    public IslandStatic island;

    public SatelliteHelpMenuScript source;

    public Shader regularShader;
    public Shader greyscaleShader;

    public GameObject costButton;
    public UI2DSprite costIcon;
    public UILabel costPrice;
    public Animator saleAnimator;  

    public void Init(MonsterStatic monsterStatic, bool owned, int islandId)
    {
        monster = monsterStatic;

        showMonsterName = true;

        // This buy command, with its extra arguments zeroed, is used to find and apply the best
        // offer and to compute the shown cost; Init never executes it.
        GameEntityBuy command = GameServerState.Instance.entityBuy_v2(monsterStatic.getDatabaseID(), islandId, 0, 0, 0, false);
        Offer bestOffer = GameServerState.Instance.findBestOffer(command, false);

        if (islandId == GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID())
        {
            showMonsterName = owned || !monsterStatic.getIsLocked(bestOffer);
        }

        island = GameServerState.Instance.getStaticData().island(islandId);

        if (showMonsterName)
        {
            monsterName.text = SOLVEDEXLocalization.Instance.getString(monsterStatic.getName());
        }
        else
        {
            monsterName.text = SOLVEDEXLocalization.Instance.getString("LABEL_UNKNOWN_MONSTER");
        }

        MonsterDataContainer mdc = GameServerState.Instance.getStaticData().monsterContainer(monster.getDatabaseID());
        MonsterDataContainer.IslandEntry ie = null;
        for (int i = 0; i < mdc.IslandData.Count; i++)
        {
            if (mdc.IslandData[i].island.Id == islandId)
            {
                ie = mdc.IslandData[i];
                break;
            }
        }

        monsterImage.load(monster.IconRef);
        if (!showMonsterName)
        {
            // A black tint hides the monster's look while its name is hidden; SetLocked may later
            // add a grey offset to this color.
            monsterImage.color = Color.black;
        }
        else
        {
            monsterImage.color = Color.white;
        }

        foreach (MonsterGene gene in monsterStatic.getSortedGenes())
        {
            GameObject ge = NGUITools.AddChild(geneGrid.gameObject, genePrefab);
            ge.GetComponent<GeneEntryScript>().Init(gene);
            // Each gene badge is scaled to 0.75 of the prefab size.
            ge.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        }

        // The offer is applied before commandCost, so the price label includes any offer effect.
        GameServerState.Instance.applyOffer(command, bestOffer);

        List<InventoryEntity> cost = monsterStatic.getCost(islandId);

        // The price only appears when the monster has a cost on this island and the player owns
        // none of it. The first cost entry is used and formatted with group separators, e.g. 12500
        // as 12,500 under an English culture.
        if (cost != null && cost.Count > 0 && GameServerState.Instance.getPlayerInventory().count(monsterStatic.getDatabaseID()) == 0)
        {
            List<InventoryEntity> inventoryEntityList = GameServerState.Instance.commandCost(command);
            costPrice.text = inventoryEntityList[0].getCount().ToString("N0");

            costIcon.load(inventoryEntityList[0].getStaticData().IconRef);
            costIcon.gameObject.SetActive(true);
            FontProperties.ApplyProperties(inventoryEntityList[0].getStaticData().fontProperties, this.costPrice);
        }

        geneGrid.Reposition();
        // Visiting another player, or a locked blade entry offer, hides the buy button.
        if (GameServerState.Instance.isVisiting())
        {
            costButton.SetActive(false);
        }

        GameEntityBuy bladeEntryGameEntityCommand = BladeEntryGameEntity.GenerateCommand(monster, islandId);

        if (bladeEntryGameEntityCommand != null && monster.getIsLocked(bladeEntryGameEntityCommand.offer))
        {
            costButton.SetActive(false);
        }

        // The entry is locked when the player's level is below the monster's level or when the
        // name is hidden.
        SetLocked((GameServerState.Instance.getPlayerLevel() < monsterStatic.getLevel()) || !showMonsterName);
        checkmark.gameObject.SetActive(owned);

        DisplayOffer(command, bestOffer);
    }

    public void DisplayOffer(Game.Shared.Command.GameEntityBuy command, Game.Shared.Offer offer)
    {
        // Only the first cost entry decides the sale state.
        List<InventoryEntity> costList = command.costWithStorage(GameServerState.Instance.getActivePlayer());

        // Don't mess with stuff when we have no cost
        if (costList.Count == 0)
            return;

        InventoryEntity cost = costList[0];

        // Discount is the percentage that the offer's coin or diamond modifier takes off a base of
        // 100, e.g. a modifier result of 80 gives 20; any other currency keeps 100.
        float discount = 100f;
        if (cost.staticData == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins())
            discount = 100 - offer.applyModGoldDown(100);
        else if (cost.staticData == GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds())
            discount = 100 - offer.applyModDiamondDown(100);

        // Idle plays when there is no discount, or when the offer has a personal valid time and
        // elapsedSeconds against its end is not positive; otherwise the OnSale state plays at
        // once.
        if (discount == 0 || (offer.PersonalValidTime != null && (GameServerState.Instance.getTime().elapsedSeconds(offer.PersonalValidTime.endTime()) <= 0)))
        {
            this.saleAnimator.CrossFadeInFixedTime("Idle", 0f);
        }
        else
        {
            this.saleAnimator.CrossFadeInFixedTime("OnSale", 0f);
        }
    }

    public void SetLocked(bool locked)
    {
        // The icon's collider is turned off for every entry, locked or not.
        monsterImage.GetComponent<BoxCollider>().enabled = false;

        if (locked)
        {
            // The grey offset is negated to darken, e.g. white 1,1,1 becomes 0.5,0.5,0.5, while
            // alpha is unchanged because its component is 0.
            Color tint = new Color(0.5f, 0.5f, 0.5f, 0f);

            if (locked)
                tint *= -1f;

            frame.color += tint;
            backing.color += tint;
            monsterImage.color += tint;
            leaf.color += tint;
            checkBG.color += tint;
            checkFG.color += tint;

            if (!GameServerState.Instance.isVisiting())
            {
                // Outside visit mode a locked entry hides its cost button; when visiting, Init has
                // already hidden it.
                costButton.SetActive(!locked);
            }

            // Every gene badge under the grid gets the same tint, so Init must have created them
            // first.
            for (int i = 0; i < geneGrid.transform.childCount; i++)
            {
                Transform child = geneGrid.transform.GetChild(i);
                child.GetComponent<GeneEntryScript>().Tint(tint);
            }

            if (locked)
            {
                // Only a level lock replaces the name with red unlock text, with {UNLOCK_LEVEL}
                // filled by the monster's level, e.g. 15.
                if (GameServerState.Instance.getPlayerLevel() < monster.getLevel())
                {
                    string text = SOLVEDEXLocalization.Instance.getString("LABEL_MAP_ENTRY_UNLOCK_LEVEL");
                    Regex rx = new Regex("{UNLOCK_LEVEL}");
                    text = rx.Replace(text, monster.getLevel().ToString());

                    this.monsterName.text = "[FF0000]" + text;
                    this.monsterName.effectColor = Color.red - Color.white / 2;
                }
            }
            else
            {
                monsterName.effectColor = new Color(0.21f, 0.33f, 0.1f);
            }
        }
    }

    public void GoToStore()
    {
        if (monster == null)
            return;

        if (source != null)
        {
            // allowMapMenu on the source menu is cleared before the store opens for this island
            // and monster.
            source.allowMapMenu = false;
        }
        
        ContextbarFunctions.BuyMonster(island.getDatabaseID(), monster.getDatabaseID());
    }

    void OnDestroy()
    {
        // Destroying an entry triggers the shared resource cleanup.
        ResourceCleanup.Instance.cleanup();
    }
}
