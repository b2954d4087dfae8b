/*
 * Base info popup that shows an entity's icon and localized name. Subclasses extend DisplayEntity.
 */
using UnityEngine;
using Game;
using Localization;

public class InfoPopup : MonoBehaviour
{
    public UI2DSprite entitySprite;
    public UILabel entityName;

    public virtual void DisplayEntity(EntityStatic entityStatic)
    {
        entitySprite.load(entityStatic.IconRef);
        entityName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entityStatic.getName());
    }
}
