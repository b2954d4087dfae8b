/*
 * List row for one friend. Init copies name, message, level, portrait and favourite flag from a
 * Friend. A click pops the row with a scale tween unless it is already marked selected, then
 * raises FriendEntrySelected with the friend and the row. SetFavourite sends the change through
 * the offer, validate and execute sequence, and updates the local flag and star only on success.
 * Tint shifts every sprite and label colour relative to the last tint applied, so tints replace
 * each other instead of adding up.
 */
#region Includes
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Singleton;
#endregion

public class FriendEntry : MonoBehaviour
{
	#region Events
	public class FriendEntrySelectedArgs : System.EventArgs
	{
		public Friend friendData;
        public FriendEntry friendEntry;
	}
	public delegate void FriendEntrySelectedDelgate(FriendEntrySelectedArgs args);
	public event FriendEntrySelectedDelgate FriendEntrySelected;
	#endregion

	#region Sprites
	public UI2DSprite notificationSprite;
	public UI2DSprite favouriteSprite;
	public UI2DSprite frameSprite;
	public UI2DSprite backingSprite;

	public UI2DSprite levelBackingSprite;
	public UI2DSprite leafSprite;
	public PlayerPortrait playerPortrait;
	#endregion

	#region Labels
	public UILabel playerName;
	public UILabel playerMessage;

	public UILabel playerLevel;
	#endregion

	#region TweenScale
	public TweenScale scaleTween;
	#endregion

	#region Fields
	private Friend friendData;
	private bool favourite;
	private Color currentTint;
	private bool selected;
	#endregion

	#region Properties
	public Friend FriendData { get { return friendData; } }
	public bool Favourite { get { return favourite; } }
	public bool Selected { get { return selected; } }
	public Color CurrentTint { get { return currentTint; } }
	#endregion

	#region Initialisation
	public void Init (Friend friendData)
	{
		this.friendData = friendData;
		this.favourite = friendData.getIsFavorite ();
		UpdateFavouriteSprite ();

		string friendName = friendData.getDisplayName ();
		if (string.IsNullOrEmpty (friendName))
		{
			playerName.text = SOLVEDEXLocalization.Instance.getString ("DEFAULT_PLAYER_NAME");
		}
		else
		{
			playerName.text = friendName;
		}

		string friendMessage = friendData.getDisplayMessage ();
		if (string.IsNullOrEmpty (friendMessage))
		{
			// An empty message shows nothing here rather than a default text.
			playerMessage.text = string.Empty;
		}
		else
		{
			playerMessage.text = friendMessage;
		}

		if (friendData.getLevel() >= GameServerState.Instance.maxPlayerLevel())
		{
			playerLevel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
		}
		else
		{
			playerLevel.text = friendData.getLevel().ToString();
		}

		// Tint starts at zero without touching any colour, so later tints are measured from the
		// colours as Init leaves them.
		currentTint = new Color (0.0f, 0.0f, 0.0f, 0.0f);

		playerPortrait.SetImage (friendData.getDisplayImage());

		notificationSprite.gameObject.SetActive (false);
	}
	#endregion

    #region Setting Fields
    public void SetFavourite(bool favourite)
    {
        // The server state is asked first; friendData and the star change only if validation
        // returns SUCCESS.
        var cmd = GameServerState.Instance.setFavoriteFriend(friendData.getUserId(), favourite);
        var offer = GameServerState.Instance.findBestOffer(cmd);
        GameServerState.Instance.applyOffer(cmd, offer);

        var validationCode = GameServerState.Instance.commandValidate(cmd);

        if (validationCode == ServerCommand.ValidationCode.SUCCESS)
        {
            GameServerState.Instance.commandExecute(cmd);
			this.friendData.setIsFavorite (favourite);
            this.favourite = favourite;

			UpdateFavouriteSprite();
        }
        else {
            // Failure shows a notification keyed by the validation code's name with an ERROR_
            // prefix.
            UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
        }
    }

    private void UpdateFavouriteSprite()
    {
        favouriteSprite.gameObject.SetActive (favourite);
    }

    /// <summary>
    /// Only stored here; OnClick reads it to decide whether to play the scale tween.
    /// </summary>
    public void SetSelected(bool selected)
    {
        this.selected = selected;
    }

    /// <summary>
    /// offset = currentTint - tint is subtracted from each colour, a net change of tint -
    /// currentTint, so the old tint is undone as the new one is applied. From zero, Tint((-0.3,
    /// -0.3, -0.3, 0)) darkens each colour by 0.3 per channel, and a later Tint of zero brightens
    /// them back.
    /// </summary>
    public void Tint (Color tint)
    {
        Color offset = currentTint - tint;

        frameSprite.color -= offset;
        backingSprite.color -= offset;
        playerPortrait.color -= offset;
        favouriteSprite.color -= offset;
        notificationSprite.color -= offset;

        levelBackingSprite.color -= offset;
        leafSprite.color -= offset;

        playerName.color -= offset;
        playerMessage.color -= offset;
        playerLevel.color -= offset;

        currentTint -= offset;
    }
    #endregion Setting Fields

    #region Event Handlers
    private void OnClick()
	{

        Debug.Log("Friend Selected: " + this.playerName.text);
        // Already-selected entries skip the scale pop; the event is raised either way.
        if (!selected) {
			scaleTween.ResetToBeginning();
			scaleTween.PlayForward();
		}

		if (FriendEntrySelected != null)
		{
			FriendEntrySelectedArgs args = new FriendEntrySelectedArgs();
			args.friendData = friendData;
            args.friendEntry = this;
			
			FriendEntrySelected(args);
		}
	}
	#endregion
}
