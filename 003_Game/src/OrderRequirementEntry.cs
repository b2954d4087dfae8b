/*
 * Shows one required item as an icon with owned and required counts, plus a checkmark once enough
 * is owned, and passes on drag events from the icon. Awake caches the DraggableUIElement on the
 * item sprite. Init relies on that cached element when it subscribes to the grab, drop and return
 * events. Grab and drop are raised again as EntryGrabbed and EntryDropped carrying this entry, so
 * listeners know which requirement was moved.
 */
using Game;
using UnityEngine;

public class OrderRequirementEntry : EntityStaticRepresentation
{
    public delegate void EntryGrabbedDelegate(OrderRequirementEntry entry);
    public event EntryGrabbedDelegate EntryGrabbed;

    public delegate void EntryDroppedDelegate(OrderRequirementEntry entry);
    public event EntryDroppedDelegate EntryDropped;

    public UI2DSprite itemSprite;
    public UILabel requiredLabel;
    public UILabel ownedLabel;
    public UI2DSprite checkmark;
    public UITable labelTable;

    private DraggableUIElement draggableUIElement;

    public DraggableUIElement DraggableUIElement { get { return draggableUIElement; } }

    /// <summary>
    /// Combined character limit for the owned and required texts; above it, both shrink and stack
    /// into one column.
    /// </summary>
    private const int MAX_STRING_LINE_LENGTH = 5;

    private void Awake()
    {
        draggableUIElement = itemSprite.GetComponent<DraggableUIElement>();
    }

    public void Init(Game.EntityStatic entityStatic, long count, bool fitBounds = true)
    {
        EntityStatic = entityStatic;

        itemSprite.load(entityStatic.IconRef);

        long requiredCount = count;
        // Owned is clamped to 0..required, so the label never shows more than needed: owning 250
        // of 100 shows 100/100.
        long ownedCount = (long)UnityEngine.Mathf.Clamp(GameServerState.Instance.getActivePlayer().getInventory().count(entityStatic.getDatabaseID()), 0, requiredCount);
        if (ownedCount >= requiredCount)
        {
            // A met requirement recolours the owned count's gradient and outline.
            ownedLabel.gradientTop = new Color(0.98f, 0.96f, 0.04f);
            ownedLabel.gradientBottom = new Color(0.45f, 0.82f, 0.0f);
            ownedLabel.effectColor = new Color(0.004f, 0.29f, 0.02f);
        }

        if (!fitBounds)
        {
            // With fitBounds false, the labels resize to their text instead of staying inside
            // their bounds.
            requiredLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
            ownedLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        }

        ownedLabel.text = string.Format("{0:n0}", ownedCount);
        requiredLabel.text = "/" + string.Format("{0:n0}", requiredCount);
        // Example: 3 owned of 10 gives "3" and "/10", 4 characters, which fits. 100 of 100 gives 7
        // characters, so both fonts drop to 75% (24 becomes 18) and stack. Thousands separators
        // count toward the length.
        if (ownedLabel.text.Length + requiredLabel.text.Length > MAX_STRING_LINE_LENGTH)
        {
            ownedLabel.fontSize = Mathf.RoundToInt(ownedLabel.fontSize * 0.75f);
            requiredLabel.fontSize = Mathf.RoundToInt(requiredLabel.fontSize * 0.75f);
            labelTable.columns = 1;
        }
        labelTable.Reposition();
        checkmark.enabled = ownedCount >= requiredCount;

        // Handlers are added on every Init call and none are removed here, so each extra Init
        // makes these events fire once more.
        draggableUIElement.ElementReturnedToOrigin += draggableUIElement_ElementReturnedToOrigin;
        draggableUIElement.ElementGrabbed += draggableUIElement_ElementGrabbed;
        draggableUIElement.ElementDropped += draggableUIElement_ElementDropped;

        // The sprite's own EntityStaticRepresentation gets the same entity, so whatever receives
        // the dragged sprite can read it.
        itemSprite.GetComponent<EntityStaticRepresentation>().EntityStatic = entityStatic;
    }

    void draggableUIElement_ElementReturnedToOrigin(DraggableUIElement sender)
    {
        // Restores the icon to unit scale when a drag returns it to its start.
        itemSprite.transform.localScale = Vector3.one;
    }

    void draggableUIElement_ElementGrabbed(object sender, System.EventArgs args)
    {
        if (EntryGrabbed != null)
        {
            EntryGrabbed.Invoke(this);
        }
    }

    void draggableUIElement_ElementDropped(object sender, System.EventArgs args)
    {
        if (EntryDropped != null)
        {
            EntryDropped.Invoke(this);
        }
    }

    public void CleanUp()
    {
        // Unity's object check also skips a sprite whose object was already destroyed.
        if (itemSprite)
        {
            NGUITools.Destroy(itemSprite.gameObject);
        }
    }
}
