/*
 * One category row: Init stores the entity type and shows the localized string keyed ENTITY_TYPE_
 * followed by the type name. Clicked raises CategorySelected with that type when a listener is
 * attached.
 */
using Game.Shared;
using UnityCommon.Singleton;
using UnityEngine;

public class CategoryEntryScript : MonoBehaviour {
    public UILabel label;
    
    Game.Shared.EntityType entityType;

    public Game.Shared.EntityType EntityType {
        get { return entityType; }
        set { entityType = value; }
    }

    public delegate void CategorySelectedDelegate(EntityType entityType);
    public event CategorySelectedDelegate CategorySelected;

    public void Init(Game.Shared.EntityType entityType) {
        this.entityType = entityType;
        this.label.text = SOLVEDEXLocalization.Instance.getString("ENTITY_TYPE_" + this.entityType.ToString());
    }

    public void Clicked() {
        if (CategorySelected != null) {
            CategorySelected(entityType);
        }
    }
}
