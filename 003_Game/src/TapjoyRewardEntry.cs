/*
 * Fills a reward row with an item icon and an owned count formatted with group separators (1234
 * shows as "1,234" under an English culture), and lets the label grow freely when fitBounds is
 * false. CleanUp destroys the icon's object.
 */
using Game;
using UnityEngine;

public class TapjoyRewardEntry : EntityStaticRepresentation
{
    public UI2DSprite itemSprite;
    public UILabel ownedLabel;
    
    public void Init(EntityStatic entityStatic, long count, bool fitBounds = true)
    {
        EntityStatic = entityStatic;
        itemSprite.load(entityStatic.IconRef);

        if (!fitBounds)
        {
            ownedLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        }

        ownedLabel.text = count.ToString("N0");

        itemSprite.GetComponent<EntityStaticRepresentation>().EntityStatic = entityStatic;
    }

    public void CleanUp()
    {
        if (itemSprite)
        {
            NGUITools.Destroy(itemSprite.gameObject);
        }
    }
}
