/*
 * Shows the player's friends in a sorted NGUI grid, reusing a pool of entries and allowing one
 * selected entry at a time. Init sends the get-friends server command and subscribes to the server
 * state's friends update. The update handler calls UpdateEntries, which compares the last viewed
 * friends list with friendEntryMap and takes entries from the pool or parks them back under
 * entryRoot. Entry clicks pass through FriendEntry_FriendEntrySelected into SelectEntry or
 * DeselectAll, which tint the grid's children and raise this list's events. Removing a friend goes
 * through a confirmation popup, and removingFriend holds the friend until the popup answers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Singleton;
using System.Text.RegularExpressions;
using System.Linq;

public class FriendsList : MonoBehaviour
{
    public GameObject friendEntryPrefab;
    public UIGrid grid;
    public GameObject entryRoot;
    public UIScrollView scrollView;
    public GameObject loadingSpinner;

    public UILabel emptyLabel;

    /// <summary>
    /// Pool of entries that are not in the grid. Each waits under entryRoot until RetrieveEntry
    /// hands it out again, and DismissEntry puts it back.
    /// </summary>
    private Queue<FriendEntry> friendEntries;
    /// <summary>
    /// Maps a user ID to the grid entry shown for that friend. UpdateEntries decides what to add
    /// and remove from these keys, so the map is kept in step with the entries parented to the
    /// grid.
    /// </summary>
    private Dictionary<string, FriendEntry> friendEntryMap;

    private FriendEntry selectedEntry;

    /// <summary>
    /// Friend awaiting the remove confirmation. RemoveFriend sets it, and
    /// FriendList_RemoveFriendConfirmation reads it when the popup answers.
    /// </summary>
    private Friend removingFriend;
    private System.Random random;

    /// <summary>
    /// Colors passed to each entry's Tint. selectedTint goes to the chosen entry, and to every
    /// entry when nothing is selected. fadedTint goes to the other entries while one is selected.
    /// </summary>
    private Color selectedTint;
    private Color fadedTint;

    public FriendEntry SelectedEntry { get { return selectedEntry; } }

    public delegate void FriendEntrySelectedDelegate(FriendEntry.FriendEntrySelectedArgs args);
    public event FriendEntrySelectedDelegate FriendEntrySelected;

    public delegate void AllEntriesDeselectedDelegate();
    public event AllEntriesDeselectedDelegate AllEntriesDeselected;

    public delegate void CloseButtonPressedDelegate();
    public event CloseButtonPressedDelegate CloseButtonPressed;

    void Awake()
    {
        friendEntries = new Queue<FriendEntry>();
        friendEntryMap = new Dictionary<string, FriendEntry>();

        // Seeded from the milliseconds elapsed since midnight. Only RandomString draws from it.
        random = new System.Random((int)DateTime.Now.TimeOfDay.TotalMilliseconds);

        // Gives FriendSort to the grid as its custom comparison for ordering children when it
        // repositions.
        grid.onCustomSort = FriendSort;

        selectedTint = new Color(0, 0, 0, 0);
        fadedTint = new Color(-0.2f, -0.35f, -0.35f, 0);
    }

    void OnDestroy()
    {
        // Removes the handler added in Init, so the singleton no longer calls into this list once
        // it is destroyed.
        GameServerState.Instance.friendsupdated -= this.GameServerState_FriendsUpdated;
    }

    /// <summary>
    /// Initialize the list
    /// </summary>
    public void Init()
    {
        // Builds the friends command, applies the best offer found for it, and validates it before
        // anything is shown or sent.
        GameServerState state = GameServerState.Instance;
        ServerCommand command = state.getFriends();
        Offer bestOffer = state.findBestOffer(command);
        state.applyOffer(command, bestOffer);
        ServerCommand.ValidationCode validation = state.commandValidate(command);

        // Offline the list arrives as a response (ResponseGetFriends), which validates as IS_RESPONSE.
        if (validation == ServerCommand.ValidationCode.SUCCESS || validation == ServerCommand.ValidationCode.IS_RESPONSE)
        {
            loadingSpinner.SetActive(true);
            emptyLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_FRIENDS_EMPTY");
            // The handler is attached before the command executes, so an update raised during
            // execution still reaches it. The spinner stays visible until that handler runs.
            GameServerState.Instance.friendsupdated += GameServerState_FriendsUpdated;
            state.commandExecute(command);
        }
        else
        {
            // For any other validation code, the empty label shows the error text and no handler
            // is attached, so the list stays empty.
            emptyLabel.text = SOLVEDEXLocalization.Instance.getString("ERROR_LOADING_FRIENDS");
            emptyLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Updates the friends list with the friend entries.
    /// </summary>
    private void Populate()
    {
        // Dismiss first empties friendEntryMap, so UpdateEntries then creates an entry for every
        // friend instead of keeping existing ones.
        Dismiss();
        UpdateEntries();
    }
    /// <summary>
    /// Dismiss all current friends list.
    /// </summary>
    public void Dismiss()
    {
        // DismissEntry reparents child 0 to entryRoot, which lowers childCount on each pass. That
        // reparenting is what lets this loop end.
        while (grid.transform.childCount > 0)
        {
            DismissEntry(grid.transform.GetChild(0).GetComponent<FriendEntry>());
        }
        // DismissEntry does not touch the map, so the map is cleared here once every entry is
        // pooled.
        friendEntryMap.Clear();
    }
    /// <summary>
    /// Update, add or remove entries based on the amount of entries already loaded.
    /// </summary>
    private void UpdateEntries()
    {
        // Clears the selection and restores tints before the set of entries changes. This also
        // raises AllEntriesDeselected on every update.
        DeselectAll();

        SortedDictionary<string, Friend> partialFriendsList = GameServerState.Instance.getLastViewedFriendsList();

        // Only friends without an entry get a new one. An existing entry is not initialised again
        // and keeps the data it was given when it was added.
        foreach (Friend friend in partialFriendsList.Values)
        {
            if (!friendEntryMap.ContainsKey(friend.getUserId()))
            {
                FriendEntry entry = RetrieveEntry();
                entry.gameObject.transform.parent = grid.transform;
                entry.Init(friend);
                entry.GetComponent<UIDragScrollView>().scrollView = scrollView;
                // DismissEntry removes this handler again, so a pooled entry reused here ends up
                // subscribed once.
                entry.FriendEntrySelected += FriendEntry_FriendEntrySelected;

                friendEntryMap.Add(friend.getUserId(), entry);
            }
        }

        // The keys are copied first because removing from a Dictionary while enumerating its keys
        // throws. Example: the map holds A and B and the list holds B and C; the loop above added
        // C, this loop dismisses A, and B stays.
        List<string> check = new List<string>(friendEntryMap.Keys);
        foreach (string userId in check)
        {
            if (!partialFriendsList.ContainsKey(userId))
            {
                DismissEntry(friendEntryMap[userId]);
                friendEntryMap.Remove(userId);
            }
        }

        // Reposition orders the grid with FriendSort and lays it out after the additions and
        // removals.
        grid.Reposition();

        emptyLabel.gameObject.SetActive(partialFriendsList.Count == 0);
    }

    /// <summary>
    /// Spawns a remove friend confirmation.
    /// </summary>
    /// <param name="friend"></param>
    public void RemoveFriend(Friend friend)
    {
        // Kept for FriendList_RemoveFriendConfirmation, which runs later when the popup answers.
        removingFriend = friend;

        string message = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_REMOVE_FRIEND");

        // Replaces every {USER_NAME} placeholder in the localized text. A friend with an empty
        // display name is called by the new-player label.
        Regex regex = new Regex("{USER_NAME}");
        message = regex.Replace(message, string.IsNullOrEmpty(friend.getDisplayName()) ? SOLVEDEXLocalization.Instance.getString("LABEL_NEW_PLAYER") : friend.getDisplayName());

        GameObject confirmationPopup = UIManager.Instance.DisplayConfirmation(message);
        ConfirmationScript confirm = confirmationPopup.GetComponent<ConfirmationScript>();
        confirm.ConfirmationSubmitted += FriendList_RemoveFriendConfirmation;
    }
    private void FriendList_RemoveFriendConfirmation(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        // A declined confirmation sends nothing but still unsubscribes below.
        if (args.confirmed)
        {
            GameServerState state = GameServerState.Instance;
            ServerCommand command = state.removeFriend(removingFriend.getUserId());
            Offer bestOffer = state.findBestOffer(command);
            state.applyOffer(command, bestOffer);
            ServerCommand.ValidationCode validation = state.commandValidate(command);

            // Unlike Init, this does not accept IS_RESPONSE; only SUCCESS executes the removal.
            if (validation == ServerCommand.ValidationCode.SUCCESS)
            {
                state.commandExecute(command);

                FriendEntry entry;
                // The friend's entry is removed locally at once. If the friend has no entry, the
                // whole grid is rebuilt from the last viewed list instead.
                if (friendEntryMap.TryGetValue(removingFriend.getUserId(), out entry))
                {
                    DismissEntry(entry);
                    friendEntryMap.Remove(removingFriend.getUserId());
                    grid.Reposition();
                }
                else
                {
                    Populate();
                }
            }
        }
        // This unsubscribe from the popup runs whether or not the friend was removed.
        sender.ConfirmationSubmitted -= FriendList_RemoveFriendConfirmation;
    }

    public void SetFavourite(Friend friend, bool favourite)
    {
        FriendEntry entry;
        // A friend with no entry is ignored. Otherwise the grid repositions, so FriendSort moves
        // the entry to match its new favourite state.
        if (friendEntryMap.TryGetValue(friend.getUserId(), out entry))
        {
            entry.SetFavourite(favourite);
            grid.Reposition();
        }
    }

    /// <summary>
    /// Callback for when the friends in the DB update.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void GameServerState_FriendsUpdated(object sender, EventArgs args)
    {
        // The spinner hides on every update, but entries refresh only when a last viewed list
        // exists.
        loadingSpinner.SetActive(false);
        if (GameServerState.Instance.getLastViewedFriendsList() != null)
            UpdateEntries();
    }

    /// <summary>
    /// Retrieve a random string with a certain length.
    /// FOR DEBUGGING PURPOSES ONLY.
    /// </summary>
    /// <param name="length"></param>
    /// <param name="alphanumeric"></param>
    /// <returns></returns>
    private string RandomString(int length, bool alphanumeric)
    {
        // Builds length characters, each picked separately with random from A to Z, plus the
        // digits when alphanumeric is set.
        string alphanumericCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + (alphanumeric ? "0123456789" : string.Empty);
        string character =
            new string(Enumerable.Repeat(alphanumericCharacters, length)
              .Select(s => s[random.Next(s.Length)])
              .ToArray());

        return character;
    }
    /// <summary>
    /// Retrieve a usable FriendEntry.
    /// </summary>
    /// <returns></returns>
    private FriendEntry RetrieveEntry()
    {
        FriendEntry entry = null;
        // Reuses a queued entry if there is one. Otherwise it instantiates the prefab under
        // entryRoot, and UpdateEntries then moves it to the grid.
        if (friendEntries.Count > 0)
        {
            entry = friendEntries.Dequeue();
        }
        else
        {
            entry = NGUITools.AddChild(entryRoot, friendEntryPrefab).GetComponent<FriendEntry>();
        }
        return entry;
    }
    /// <summary>
    /// Dismisses a FriendEntry and moves it to the entryRoot.
    /// </summary>
    /// <param name="friendEntry"></param>
    private void DismissEntry(FriendEntry friendEntry)
    {
        // Unsubscribing keeps a pooled entry from reaching this list's selection handler, and lets
        // a later reuse subscribe it again without a second subscription.
        friendEntry.FriendEntrySelected -= FriendEntry_FriendEntrySelected;
        friendEntry.gameObject.transform.parent = entryRoot.transform;
        friendEntries.Enqueue(friendEntry);
    }
    /// <summary>
    /// Callback for when a friend entry is selected.
    /// </summary>
    /// <param name="args"></param>
    private void FriendEntry_FriendEntrySelected(FriendEntry.FriendEntrySelectedArgs args)
    {
        // A click on an unselected entry raises FriendEntrySelected and then selects it. A click
        // on the entry that is already selected deselects everything.
        if (!args.friendEntry.Selected)
        {
            if (FriendEntrySelected != null)
            {
                FriendEntrySelected(args);
            }
            SelectEntry(args.friendEntry);
        }
        else
        {
            DeselectAll();
        }
    }
    /// <summary>
    /// Selects a friend entry and tints the other entries under it.
    /// </summary>
    /// <param name="entry"></param>
    private void SelectEntry(FriendEntry entry)
    {
        // One pass over the grid marks the chosen entry and fades all the others, clearing any
        // other entry still flagged as selected.
        selectedEntry = entry;

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            FriendEntry friendEntry = grid.transform.GetChild(i).GetComponent<FriendEntry>();
            if (friendEntry == entry)
            {
                friendEntry.SetSelected(true);
                friendEntry.Tint(selectedTint);
            }
            else
            {
                if (friendEntry.Selected)
                {
                    friendEntry.SetSelected(false);
                }
                friendEntry.Tint(fadedTint);
            }
        }
    }
    /// <summary>
    /// Deselects all friend entries
    /// </summary>
    public void DeselectAll()
    {
        selectedEntry = null;
        if (AllEntriesDeselected != null)
        {
            AllEntriesDeselected();
        }

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            FriendEntry friendEntry = grid.transform.GetChild(i).GetComponent<FriendEntry>();
            friendEntry.SetSelected(false);
            friendEntry.Tint(selectedTint);
        }
    }
    /// <summary>
    /// Raises CloseButtonPressed.
    /// </summary>
    public void CloseMenu()
    {
        if (CloseButtonPressed != null)
        {
            CloseButtonPressed();
        }
    }

    /// <summary>
    /// Sorts the friends list by: Favourite status, Name, Level and User ID.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static int FriendSort(Transform a, Transform b)
    {
        // Order: favourites first, then display name ascending, then higher level first, then user
        // ID ascending. Example: two non-favourites with the same name at levels 5 and 9 put the
        // level 9 friend first.
        FriendEntry aFriend = a.GetComponent<FriendEntry>();
        FriendEntry bFriend = b.GetComponent<FriendEntry>();

        //Sort by favourites.
        if (aFriend.Favourite != bFriend.Favourite)
            return bFriend.Favourite.CompareTo(aFriend.Favourite);

        //Sort by name. An empty name is sorted as the default player name.
        string defaultName = SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_NAME");
        // Empty names compare as the default player name, so they sort alongside that name.
        string aFriendName = aFriend.FriendData.getDisplayName();
        aFriendName = string.IsNullOrEmpty(aFriendName) ? defaultName : aFriendName;
        string bFriendName = bFriend.FriendData.getDisplayName();
        bFriendName = string.IsNullOrEmpty(bFriendName) ? defaultName : bFriendName;
        if (aFriendName == bFriendName)
        {
            //Sort by level.
            if (aFriend.FriendData.getLevel() == bFriend.FriendData.getLevel())
            {
                // User ID is the last key, so two entries compare as equal only when their IDs
                // match.
                return aFriend.FriendData.getUserId().CompareTo(bFriend.FriendData.getUserId());
            }
            else
            {
                // Negated so that the higher level comes first.
                return -aFriend.FriendData.getLevel().CompareTo(bFriend.FriendData.getLevel());
            }
        }
        else
            return aFriendName.CompareTo(bFriendName);
    }
}
