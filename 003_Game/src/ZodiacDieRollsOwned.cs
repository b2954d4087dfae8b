/*
 * Shows how many of one item, freeSpinStatic, the player owns, as "x N" with the item's icon. When
 * the HUD reports a change to that item, the label refreshes and punches its scale. The handler is
 * subscribed in Awake and removed in OnDestroy.
 */
using DG.Tweening;
using Game;
using UnityEngine;

public class ZodiacDieRollsOwned : MonoBehaviour
{
    public EntityStatic freeSpinStatic;
    public UILabel countLabel;
    public UI2DSprite iconSprite;

    bool allowUpdate = true;
    public bool AllowUpdate
    {
        get { return allowUpdate; }
        set { allowUpdate = value; }
    }

    void Awake()
    {
        UIManager.Instance.hud.ItemQuantityModified += hud_ItemQuantityModified;
        Refresh();
    }

    void OnDestroy()
    {
        UIManager.Instance.hud.ItemQuantityModified -= hud_ItemQuantityModified;
    }

    public void Refresh()
    {
        iconSprite.load(freeSpinStatic.IconRef);
        countLabel.text = "x " + GameServerState.Instance.getPlayerInventory().count(freeSpinStatic.getDatabaseID()).ToString();
    }

    void hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
    {
        for (int i = 0; i < args.inventoryEntities.Length; ++i)
        {
            // While AllowUpdate is false, changes are ignored until something calls Refresh. The
            // break makes one event refresh at most once.
            if (allowUpdate && args.inventoryEntities[i].getStaticData() == freeSpinStatic)
            {
                Refresh();
                // Punches the scale by one unit on each axis over 0.75 seconds, with vibrato 2 and
                // elasticity 0.2.
                countLabel.transform.DOPunchScale(Vector3.one, 0.75f, 2, 0.2f);
                break;
            }
        }
    }
}
