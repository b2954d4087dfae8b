/*
 * Fills an info card for an entity: monsters show their egg sprite, other entities load their icon
 * by reference, and the name and description are looked up as localization keys, with the name
 * styled by the entity's font properties.
 */
#region Includes
using Game;
using UnityEngine;
using UnityCommon.Singleton;
#endregion

public class EntityStaticInfoWidget : MonoBehaviour
{
    public UI2DSprite itemIcon;
    public UILabel itemName;
    public UILabel itemDesc;

    public void Init(EntityStatic entityStatic)
    {
        if (entityStatic is MonsterStatic)
        {
            itemIcon.sprite2D = (entityStatic as MonsterStatic).Egg;
        }
        else
        {
            itemIcon.load(entityStatic.IconRef);
        }


        FontProperties.ApplyProperties(entityStatic.fontProperties, itemName);
        itemName.text = SOLVEDEXLocalization.Instance.getString(entityStatic.getName());
        itemDesc.text = SOLVEDEXLocalization.Instance.getString(entityStatic.getDescription());
    }
}
