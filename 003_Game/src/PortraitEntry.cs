/*
 * One portrait choice in the portrait menu. Init subscribes to its PlayerPortrait's load event
 * before asking it to load, then forwards each load as PortraitEntryLoaded. Clicks are forwarded
 * as PortraitEntrySelected. Toggle shows selection with full color and a check mark, or half grey
 * with no check mark.
 */
using System;
using UnityEngine;

public class PortraitEntry : MonoBehaviour
{
    public class PortraitEntrySelectedArgs : EventArgs
    {
        public PortraitEntry entry;
    }

    public delegate void PortraitEntrySelectedDelgate(PortraitEntrySelectedArgs args);
    public event PortraitEntrySelectedDelgate PortraitEntrySelected;

    public delegate void PortraitEntryLoadedDelegate(PortraitEntrySelectedArgs args);
    public event PortraitEntryLoadedDelegate PortraitEntryLoaded;

    public PlayerPortrait playerPortrait;
    public UI2DSprite checkSprite;
    [HideInInspector]
    public Game.PortraitStatic portraitStatic;

    public void Init(Game.PortraitStatic portrait)
    {
        this.portraitStatic = portrait;
        // The handler is attached before SetPortrait starts the load, so the first load is not
        // missed.
        playerPortrait.PortraitLoaded += playerPortrait_PortraitLoaded;
        playerPortrait.SetPortrait(portraitStatic.getDatabaseID());
    }

    private void playerPortrait_PortraitLoaded(PlayerPortrait.PortraitLoadedArgs args)
    {
        if (PortraitEntryLoaded != null)
            PortraitEntryLoaded(new PortraitEntrySelectedArgs() { entry = this });
    }
	
    /// <summary>
    /// Sets both icon and frame color through PlayerPortrait.color. Half grey marks an unselected
    /// entry.
    /// </summary>
    public void Toggle(bool active)
    {
        if (active)
            this.playerPortrait.color = new Color(1, 1, 1);
        else
            this.playerPortrait.color = new Color(0.5f, 0.5f, 0.5f);
        checkSprite.gameObject.SetActive(active);
    }

    /// <summary>
    /// Calls PortraitEntrySelected if not null.
    /// </summary>
    void OnClick()
    {
        // NGUI sends OnClick to this object when it is clicked. Nothing is raised if there are no
        // subscribers.
        if (PortraitEntrySelected != null)
        {
            PortraitEntrySelectedArgs args = new PortraitEntrySelectedArgs();
            args.entry = this;
            PortraitEntrySelected(args);
        }
    }
}
