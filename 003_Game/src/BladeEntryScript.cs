/*
 * Base component for blade menu entries: it holds the shared sprites, the parent panel and menu,
 * and the grabbed and dropped events. Subclasses raise those events through RaiseEntryGrabbed and
 * RaiseEntryDropped, because C# lets only the declaring class invoke an event. The base Init does
 * no setup and returns null; entry types override it to build their view and return the command
 * they priced.
 */
using UnityEngine;
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.


using Game;
using Game.Shared;
using Game.Shared.Command;

/// <summary>
/// BladeEntryScript is a view-only instance that is parented to the bladecontent in BladeMenu
/// </summary>
public class BladeEntryScript : MonoBehaviour
{
    public delegate void EntryGrabbedDelegate(BladeEntryScript entry);
    public event EntryGrabbedDelegate EntryGrabbed;

    public delegate void EntryDroppedDelegate(BladeEntryScript entry);
    public event EntryDroppedDelegate EntryDropped;

    protected const float MIN_SCALE = 0.8f;
    protected const string BASE_DIR = "Prefabs/";
    public UI2DSprite objectSprite;
    public UI2DSprite frame;
    public UI2DSprite backing;
    public GameObject animationRoot;

    protected UIPanel parentPanel;
    protected BladeMenuScript parentMenu;

    protected Color redTint;

    protected virtual void Awake()
    {
        redTint = new Color(1f, 0.5f, 0.5f, 1);
    }

    public virtual ServerCommand Init(BladeMenuScript parent, EntityStatic entity)
    {
        return null;
    }

    /// <summary>
    /// Replaces the object sprite's colour outright, unlike the additive lock tints used by the
    /// entry subclasses.
    /// </summary>
    public virtual void Tint(Color color)
    {
        objectSprite.color = color;
    }

    public void RaiseEntryGrabbed(BladeEntryScript sender)
    {
        if (EntryGrabbed != null)
            EntryGrabbed(sender);
    }

    public void RaiseEntryDropped(BladeEntryScript sender)
    {
        if (EntryDropped != null)
            EntryDropped(sender);
    }
}
