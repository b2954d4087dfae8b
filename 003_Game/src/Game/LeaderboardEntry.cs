/*
 * Displays one leaderboard row with a portrait, a name, a rank and a score. The data comes either
 * from the current player's GameServerState or from a given PlayerInfo. Tapping a row that belongs
 * to another player passes it to the owning LeaderboardMenuScript through OpenEntry. VisitIsland
 * raises OnVisitIsland for whoever subscribed. One of the Init overloads must run before
 * OpenEntry, because OpenEntry reads both userId and menu.
 */
using UnityEngine;
using Game;
using UnityCommon.Singleton;

namespace Game
{
	public class LeaderboardEntry : MonoBehaviour
	{
		public GameObject root;
		public UI2DSprite backingColor;
		public PlayerPortrait playerPortrait;
		public UILabel leaderboardPoints;
		public UILabel rankLabel;
		public UILabel nameLabel;

		private LeaderboardMenuScript menu;

		private string userId;
		private string displayImage;
	    public string UserId {
	        get {
	            return userId;
	        }
	        set {
	            userId = value;
	        }
	    }
	    public string DisplayImage {
	        get {
	            return displayImage;
	        }
	        set {
	            displayImage = value;
	        }
	    }

	    public delegate void VisitIslandDelegate (LeaderboardEntry entry);
	    public event VisitIslandDelegate OnVisitIsland;

		/// <summary>
		/// Init for the player's own row, which sets no rank, score or DisplayImage; setUserRank
		/// can fill in the rank afterwards.
		/// </summary>
		public void Init (LeaderboardMenuScript menu) {
	        playerPortrait.SetImage(GameServerState.Instance.getDisplayImage());
			nameLabel.text = GetPlayerName (GameServerState.Instance.getDisplayName());
			userId = GameServerState.Instance.getPlayerUserID ();
			this.menu = menu;
		}

		public void Init (PlayerInfo player, int rank, long score, LeaderboardMenuScript menu) {
			playerPortrait.SetImage(player.getDisplayImage());
			nameLabel.text = GetPlayerName(player.getDisplayName());
			rankLabel.text = rank.ToString ();
			// A negative score is shown as 0.
			leaderboardPoints.text = (score < 0 ? 0 : score).ToString();
			userId = player.getUserId ();
			displayImage = player.getDisplayImage();
			this.menu = menu;
		}

	    public void VisitIsland() {
	        if(OnVisitIsland != null) {
	            OnVisitIsland(this);
	        }
	    }

		private string GetPlayerName(string displayName) {
			// A null or empty name falls back to the localized "LABEL_NEW_PLAYER" string.
			return (displayName == null || displayName == string.Empty ? SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("LABEL_NEW_PLAYER") : displayName);
	    }

		/// <summary>
		/// Stretches the widget between the grandparent's left and right edges with a 25-unit inset
		/// on each side, with anchors evaluated once on start. It needs a UIWidget on this object
		/// and two levels of parents.
		/// </summary>
		protected void UpdateEntryAnchors() {
			UIWidget uiWidget = GetComponent<UIWidget> ();
			uiWidget.leftAnchor.target = transform.parent.parent;
			uiWidget.leftAnchor.absolute = 25;
			uiWidget.rightAnchor.target = transform.parent.parent;
			uiWidget.rightAnchor.absolute = -25;
			uiWidget.updateAnchors = UIRect.AnchorUpdate.OnStart;
		}

		public void setUserBackingColor() {
			backingColor.color = new Color(0.52f,0.87f,0.09f);
		}

	  public void setUserRank(int rank) {
	    // null is -1
	    if (rank == -1) {
	      rankLabel.text = "--";
	    } else {
	      // Converts a zero-based rank to a one-based label, so 0 shows "1" and 4 shows "5".
	      rankLabel.text = (rank + 1).ToString();
	    }
	  }

		public void OpenEntry() {
			// Tapping your own row does nothing.
			if (!userId.Equals (GameServerState.Instance.getPlayerUserID ())) {
				menu.OpenEntry (this);
			}
		}
	}
}
