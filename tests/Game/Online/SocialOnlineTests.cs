using System.Linq;
using Game;
using Game.Shared;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The social screens online against the game server stand-in: the mailbox, friends and
    /// visits, the top islands and the airship leaderboards. Where another player is involved, a
    /// first player is made in one run folder, then the one who acts in a new one.
    /// </summary>
    [Collection("Engine")]
    public class SocialOnlineTests
    {
        static PlayerState Player
        {
            get { return GameServerState.Instance.getActivePlayer(); }
        }

        /// <summary>
        /// A new player online, with the home island's objects loaded.
        /// </summary>
        static Grid NewPlayer(OnlineTests.StandIn server)
        {
            OnlineTests.BootOnline(server);
            Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
            return Object.FindObjectOfType<Grid>();
        }

        /// <summary>
        /// The friends menu (the HUD's friends button) and its add button, with a code typed.
        /// </summary>
        static AddFriendPopup TypeFriendCode(string code)
        {
            ContextbarFunctions bar = new ContextbarFunctions();
            bar.ShowFriends();
            bar.ShowAddFriend();
            AddFriendPopup popup = Social.Top<AddFriendPopup>();
            popup.friendCodeInput.label.text = code;
            return popup;
        }

        /// <summary>
        /// The friends menu by the HUD's friends button, once the server's list is in.
        /// </summary>
        static FriendsList OpenFriends()
        {
            new ContextbarFunctions().ShowFriends();
            FriendsList list = Social.Child<FriendsList>(Social.Top<FriendsMenuScript>());
            Assert.True(OnlineTests.RunUntil(() => !list.loadingSpinner.activeSelf, 5), "the friend list did not arrive");
            return list;
        }

        /// <summary>
        /// Job 13: the second player adds the first by friend code, sees them in the list, visits
        /// their island and rates it, goes home, marks them favourite and removes them.
        /// </summary>
        [Fact]
        public void Friends_AddByCode_VisitAndRate_ThenFavouriteAndRemove()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                NewPlayer(server);
                string friendId = Player.getUserId();
                string code = Player.getFriendCode();
                NewPlayer(server);

                TypeFriendCode(code.ToLowerInvariant()).SubmitFriendCode();
                Assert.True(OnlineTests.RunUntil(() => Social.Top<FriendsMenuScript>() != null, 5), "the friend code was not taken");
                FriendsMenuScript menu = Social.Top<FriendsMenuScript>();
                FriendsList list = Social.Child<FriendsList>(menu);
                FriendEntry entry = list.grid.GetComponentsInChildren<FriendEntry>().Single();
                Assert.Equal(friendId, entry.FriendData.getUserId());

                entry.SendMessage("OnClick");
                new ContextbarFunctions().VisitIsland();
                Assert.True(OnlineTests.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() != null
                    && !UIManager.Instance.hud.contextbar_.IsDisabled(), 10), "the visit did not arrive");
                Assert.Equal(friendId, GameServerState.Instance.getUIPlayer().getUserId());

                // The visiting context bar's rating button; then home by its home button.
                UIManager.Instance.hud.contextbar_.GetComponentsInChildren<RateIslandAttachment>(true).Single().Like();
                new ContextbarFunctions().LeaveFriendIsland();
                Assert.True(OnlineTests.RunUntil(() => !GameServerState.Instance.isVisiting()
                    && UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() == null, 10), "the way home did not load");

                // The top islands (job 14) tally the vote for the friend's home island.
                new ContextbarFunctions().ViewTopIslands();
                TopIslandsMenuScript top = Social.Top<TopIslandsMenuScript>();
                Assert.True(OnlineTests.RunUntil(() => top.grid.transform.childCount > 0, 5), "the top islands did not arrive");
                TopIslandEntry island = top.grid.GetComponentsInChildren<TopIslandEntry>().Single();
                Assert.Equal(new object[] { friendId, 1, GameServerStateBase.coreIsland().getDatabaseID() }, new object[] { island.Entry.userId, island.Entry.score, island.IslandId });

                // Favourite, then removed: each reopened list is the server's.
                entry = OpenFriends().grid.GetComponentsInChildren<FriendEntry>().Single();
                entry.SendMessage("OnClick");
                Social.Top<FriendsMenuScript>().ToggleFavourite();
                UIManager.Instance.PopMenu();
                entry = OpenFriends().grid.GetComponentsInChildren<FriendEntry>().Single();
                Assert.True(entry.Favourite);
                entry.SendMessage("OnClick");
                Social.Top<FriendsMenuScript>().RemoveFriend();
                Social.Top<ConfirmationScript>().Confirm();
                UIManager.Instance.PopMenu();
                Assert.Empty(OpenFriends().grid.GetComponentsInChildren<FriendEntry>());
            }
        }
    
        /// <summary>
        /// A code no player has is refused: the popup shows the error and lets the player try
        /// again, and the list stays as it was.
        /// </summary>
        [Fact]
        public void AddFriend_UnknownCodeIsRefused()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                NewPlayer(server);
                AddFriendPopup popup = TypeFriendCode("NOSUCHCODE");

                popup.SubmitFriendCode();

                Assert.True(OnlineTests.RunUntil(() => Social.Notification() != null, 5), "no answer came");
                Assert.Equal("ERROR_INVALID_FRIEND_CODE", Social.Notification());
                Assert.True(popup.addButton.isEnabled);
                Assert.False(popup.loadingSpinner.activeSelf);
                Assert.Empty(GameServerState.Instance.getLastViewedFriendsList());
            }
        }
    }
}
