/*
 * Displays one recipe ingredient: the item's icon, a check mark shown while the player's inventory
 * holds at least one of it, and an optional trailing plus sign.
 */
using Game;
using UnityEngine;

public class WhirlpoolRecipeComponent : MonoBehaviour
{
    public UI2DSprite itemSprite;
    public UI2DSprite checkMark;
    public UILabel plusLabel;

    private EntityStatic entityStatic;

    public void Init(EntityStatic entityStatic)
    {
        this.entityStatic = entityStatic;
        this.itemSprite.load(entityStatic.IconRef);

        UpdateStatus();
    }

    public void UpdateStatus()
    {
        // The inventory count must be above zero to show the mark. Init calls this once, and it is
        // public so the mark can be refreshed after the inventory changes.
        this.checkMark.gameObject.SetActive(GameServerState.Instance.getPlayerInventory().count(this.entityStatic.getDatabaseID()) > 0);
    }

    public void ShowPlus(bool show)
    {
        this.plusLabel.gameObject.SetActive(show);
    }
}
