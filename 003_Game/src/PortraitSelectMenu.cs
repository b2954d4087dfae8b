/*
 * Lets the player choose a portrait. Init shows the friend's name, disables the HUD context bar
 * and builds one PortraitEntry per usable portrait; Pop enables the bar again. The choice is kept
 * in selectedEntry and is reflected in the large playerPortrait preview and in the entries' tints.
 * Confirm turns it into a db: or fb: image string and sends that to the server as a change-image
 * command. The entry matching the player's current display image is selected once its portrait
 * finishes loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Game;
using Game.Shared;
using UnityCommon.Singleton;
using Game.Shared.Command;

public class PortraitSelectMenu : MenuScript
{
    public UILabel  playerName;
    public PlayerPortrait playerPortrait;
    public GameObject portraitEntryPrefab;

    public UIScrollView scrollView;
    public UIGrid grid;

    private List<PortraitEntry> allEntries;
    private PortraitEntry selectedEntry;

    public Game.PortraitStatic defaultPortrait;
    public Game.PortraitStatic facebookPortrait;

    public class PortraiChangedArgs : EventArgs
    {
        public Game.PortraitStatic portrait;
    }

    public delegate void PortraitChangedDelgate(PortraiChangedArgs args);
    public event PortraitChangedDelgate PortraitChanged;

    public void Init(Friend friend)
    {
        base.Init();

        playerName.text = friend.getDisplayName();
        // An empty display name falls back to the localized default player name.
        string displayName = friend.getDisplayName();
        if(string.IsNullOrEmpty(displayName))
        {
            playerName.text = SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_NAME");
        }
        else
        {
            playerName.text = displayName;
        }

        // Disabled here and enabled again in Pop, so every way out of the menu goes through Pop.
        UIManager.Instance.hud.contextbar_.Disable();

        Populate();
    }
    /// <summary>
    /// Checks if player has the required entity to use the portrait.
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    private bool isPortraitUnlocked(PortraitStatic p)
    {
        // A portrait with a required entity counts as unlocked when the inventory holds at least
        // one of that entity. Otherwise the inventory must hold at least one of the portrait
        // itself.
        if (p.RequiredEntity.Id != 0)
        {
            return Game.GameServerState.Instance.getPlayerInventory().count(p.RequiredEntity.Id) > 0;
        }
        else
        {
            return Game.GameServerState.Instance.getPlayerInventory().count(p.getDatabaseID()) > 0;
        }
    }
	
	/// <summary>
	/// Populate all the transparent blocks with portraits from the static data
	/// </summary>
    private void Populate()
    {
        allEntries = new List<PortraitEntry>();
        PortraitEntry initialEntry = null;

        List<PortraitStatic> portraits = GameServerState.Instance.getStaticData().portraitList();
        // Sorted by name first. Then the default and Facebook portraits are removed and reinserted
        // at indices 0 and 1. For a portrait that is absent, Find returns null and
        // List.Remove(null) just returns false.
        portraits.Sort(PortraitSort);

        //Remove the default and the Facebook portrait so we can add them at the front at a fixed position.
        portraits.Remove(portraits.Find(x => x.getDatabaseID() == defaultPortrait.getDatabaseID()));
        portraits.Remove(portraits.Find(x => x.getDatabaseID() == facebookPortrait.getDatabaseID()));

        //Add the default and Facebook portrait at the front.
        portraits.Insert(0, defaultPortrait);
        
        //If the user is logged in, show their Facebook portrait.
        if (SOLVEDEXFacebook.isLoggedIn())
            portraits.Insert(1, facebookPortrait);

        foreach (PortraitStatic p in portraits)
        {
            // Portraits without an image get no entry.
            if (!p.Image)
            {
                continue;
            }

            bool isDefault = p.getDatabaseID() == defaultPortrait.getDatabaseID();
            bool isFacebook = p.getDatabaseID() == facebookPortrait.getDatabaseID();
            // The default and Facebook portraits skip the unlock check.
            if (isDefault || isFacebook || isPortraitUnlocked(p))
            {
                GameObject entryObj = NGUITools.AddChild(grid.gameObject, portraitEntryPrefab);

                UIDragScrollView dragScroll = entryObj.AddComponent<UIDragScrollView>();
                dragScroll.scrollView = scrollView;

                PortraitEntry entry = entryObj.GetComponent<PortraitEntry>();

                string currentDisplayImage = GameServerState.Instance.getDisplayImage();
                //Retrieve display image that the player has, and selected that portrait.
                if (initialEntry == null)
                {
                    //Database Portrait Check
                    if (string.IsNullOrEmpty(currentDisplayImage) || currentDisplayImage == "db:" + p.getDatabaseID())
                    {
                        initialEntry = entry;
                        // Selection waits until this entry's portrait has loaded, through
                        // initialEntry_PortraitEntryLoaded.
                        initialEntry.PortraitEntryLoaded += initialEntry_PortraitEntryLoaded;
                    }
                    else
                    {
                        //Facebook Portrait Check
                        if (currentDisplayImage.StartsWith("fb:") && isFacebook)
                        {
                            initialEntry = entry;
                            initialEntry.PortraitEntryLoaded += initialEntry_PortraitEntryLoaded;
                        }
                        else
                        {
                            // Entries that do not match start greyed out.
                            entry.Toggle(false);
                        }
                    }
                }
                else
                {
                    entry.Toggle(false);
                }

                entry.PortraitEntrySelected += entry_PortraitEntrySelected;
                allEntries.Add(entry);
                // Init runs after the load handler above is attached, so the initial entry's load
                // reaches it.
                entry.Init(p);

                if (isFacebook)
                {
                    // The Facebook entry also loads the logged-in user's Facebook picture.
                    entry.playerPortrait.SetFacebook(SOLVEDEXFacebook.uid());
                }
            }
        }

        // If nothing matched, the first entry is selected at once instead of waiting for a load.
        if (initialEntry == null)
        {
            SelectEntry(allEntries[0]);
        }
        // Lays out the grid and returns the scroll view to its start, kept within its bounds.
        grid.Reposition();
        scrollView.ResetPosition();
        scrollView.RestrictWithinBounds(true);
    }

    private void initialEntry_PortraitEntryLoaded(PortraitEntry.PortraitEntrySelectedArgs args)
    {
        SelectEntry(args.entry);
    }

    /// <summary>
    /// A sorting method that sorts by Unity name.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public int PortraitSort(PortraitStatic a, PortraitStatic b)
    {
        // Compares the objects' names with string.CompareTo, which gives ascending name order.
        return a.name.CompareTo(b.name);
    }

    /// <summary>
    /// Selects a PortraitEntry, and tints all unselected PortraitEntries.
    /// </summary>
    /// <param name="entry"></param>
    private void SelectEntry(PortraitEntry entry)
    {
        selectedEntry = entry;
        // Every other entry is greyed out. A null entry leaves them all grey and the preview
        // unchanged.
        for (int i = 0; i < allEntries.Count; i++)
        {
            if (allEntries[i] == selectedEntry)
                continue;
            allEntries[i].Toggle(false);
        }

        if (entry != null)
        {
            entry.Toggle(true);
            // The preview uses PlayerPortrait.SetPortrait, which loads the Facebook picture for
            // the Facebook portrait ID when the user is logged in.
            playerPortrait.SetPortrait(entry.portraitStatic.getDatabaseID());
        }
    }

    /// <summary>
    /// Callback for the PortraitEntry.
    /// </summary>
    /// <param name="args"></param>
    private void entry_PortraitEntrySelected(PortraitEntry.PortraitEntrySelectedArgs args)
    {
        // Clicking the entry that is already selected does nothing.
        if (selectedEntry != args.entry)
        {
            SelectEntry(args.entry);
        }
    }

    public override void Pop()
    {
        base.Pop();

        // Restores the context bar disabled in Init.
        UIManager.Instance.hud.contextbar_.Enable();

        TransitionComplete();
    }

    /// <summary>
    /// Confirms the change of the portrait.
    /// </summary>
    public void Confirm()
    {
        if (selectedEntry != null)
        {
            // Builds the same db:<id> or fb:<uid> format that Populate compares with the current
            // display image.
            string portraitStaticString = string.Empty;

            if (selectedEntry.portraitStatic.getDatabaseID() == facebookPortrait.getDatabaseID())
            {
                portraitStaticString = "fb:" + SOLVEDEXFacebook.uid();
            }
            else
            {
                portraitStaticString = "db:" + selectedEntry.portraitStatic.getDatabaseID();
            }

            ServerPlayerImage command = GameServerState.Instance.changeImage(portraitStaticString);

            Offer bestOffer = GameServerState.Instance.findBestOffer(command);
            GameServerState.Instance.applyOffer(command, bestOffer);

            // PortraitChanged is raised only after a SUCCESS validation has executed the command.
            if (GameServerState.Instance.commandValidate(command) == ServerCommand.ValidationCode.SUCCESS)
            {
                GameServerState.Instance.commandExecute(command);

                if (PortraitChanged != null)
                    PortraitChanged(new PortraiChangedArgs() { portrait = selectedEntry.portraitStatic });
            }
        }

        // The menu closes whether or not the change was sent.
        Pop();
    }
    /// <summary>
    /// Discards the change and goes back to the previous menu.
    /// </summary>
    public void Cancel()
    {
        // Closes without sending any command.
        Pop();
    }
}
