using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is used only for the hotel page.
/// </summary>
public class HotelEntryScript : MonoBehaviour 
{
    public delegate void OnEntryDraggedDelegate(HotelEntryScript entry);
    public event OnEntryDraggedDelegate OnEntryDragged;


    public UI2DSprite entitySprite;
    public UILabel entityTitle;
    public UILabel entitySubtitle;
    public UILabel entityLevelLabel;
    public UIWidget entityLevelWidget;
    public DraggableToGrid draggableToGrid;
    
    /// <summary>
    /// To ensure that all elements are tinted, add every element you want tinted into here.
    /// </summary>
    public List<UIWidget> entitiesToTint;
    private Game.WorldEntity worldEntity;
    private UIDragScrollView dragScrollView;
    private bool enabled = true;

    public UIDragScrollView DragScrollView { get { return dragScrollView; } }
    public Game.WorldEntity WorldEntity { get { return worldEntity; } }

    public void Init(Game.WorldEntity worldEntity)
    {
        this.worldEntity = worldEntity;

        dragScrollView = GetComponent<UIDragScrollView>();

        entitySprite.load(worldEntity.getStaticData().IconRef);
        if(worldEntity is Game.Monster)
        {

            Game.Monster monster = worldEntity as Game.Monster;
            

            entityTitle.text = monster.getName();
            entitySubtitle.text = SOLVEDEXLocalization.Instance.getString(monster.getStaticData().getName());
            entityLevelLabel.text = monster.getLevel().ToString();
        }
        else
        {
            entityTitle.text = SOLVEDEXLocalization.Instance.getString(worldEntity.getStaticData().getName());
            entitySubtitle.gameObject.SetActive(false);
            entityLevelWidget.gameObject.SetActive(false);
        }
        draggableToGrid.worldEntity = worldEntity;
        draggableToGrid.entityStatic = worldEntity.getStaticData();
        draggableToGrid.ElementDragged += draggableToGrid_ElementDragged;
    }

    /// <summary>
    /// If an entry is disabled, every element in this script will be tinted a bit and the 
    /// UI2DSprite box collider inside the entitySprite object will be disabled.
    /// </summary>
    /// <param name="enabled"></param>
    public void SetEnabled(bool enabled)
    {
        // Repeated calls with the same state are ignored, because Tint multiplies and would keep
        // darkening or brightening.
        if (this.enabled == enabled)
            return;

        entitySprite.GetComponent<BoxCollider>().enabled = enabled;
        // Multiplying by 2 reverses a previous 0.5 tint, so a disable then enable restores the
        // colours, except channels that were clipped.
        Tint(enabled ? new Color(2, 2, 2, 1) : new Color(0.5f, 0.5f, 0.5f, 1));

        this.enabled = enabled;
    }
	
	/// <summary>
	/// Callback for the draggableToGrid script when the entry is dragged.
	/// </summary>
	/// <param name="args"></param>
    void draggableToGrid_ElementDragged(DraggableUIElement.ElementDraggedArgs args)
    {
        if (OnEntryDragged != null)
            OnEntryDragged(this);
    }

    void OnDestroy()
    {
        draggableToGrid.ElementDragged -= draggableToGrid_ElementDragged;
    }

    /// <summary>
    /// Tint every single UIWidget inside entitiesToTint by multiplying it with a specific color.
    /// </summary>
    /// <param name="tint"></param>
    public void Tint(Color tint)
    {
        // Only UI2DSprite and UILabel entries are tinted; other widget types in the list are
        // skipped.
        for(int i = 0; i < entitiesToTint.Count; i++)
        {
            if (entitiesToTint[i] is UI2DSprite)
                (entitiesToTint[i] as UI2DSprite).color *= tint;
            else if (entitiesToTint[i] is UILabel)
                (entitiesToTint[i] as UILabel).color *= tint;
        }
    }
}
