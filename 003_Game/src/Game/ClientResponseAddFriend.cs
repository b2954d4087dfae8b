/*
 * Client handlers for add-friend responses: each runs the base processing, copies the player's
 * friend list into GameServerState as the last viewed list, and on the front end raises a friends
 * update.
 */
using Game.Shared.Command;
using Game.Shared;

namespace Game
{
	internal class ClientResponseAddFriend : ResponseAddFriend
	{
		public ClientResponseAddFriend() : base()
		{
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			// Only a non-null friend refreshes the stored list and raises the update; the
			// friend-added trigger still fires on the front end, even when friend is null.
			if (friend != null) {
				GameServerState.Instance.internalSetLastViewedFriendsList(player.getFriendList());

				if (GameServerStateBase.isForFrontEnd) {

					GameServerState.Instance.triggerFriendsUpdate();
					
				}
			}
			if (GameServerStateBase.isForFrontEnd) {
				GameServerState.Instance.triggerFriendAdded(friend);
			}
		}
	}

	internal class ClientResponseAddFacebookFriends : ResponseAddFacebookFriends
	{
		public ClientResponseAddFacebookFriends() : base()
		{
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			GameServerState.Instance.internalSetLastViewedFriendsList(player.getFriendList());

			if (GameServerStateBase.isForFrontEnd) {

				GameServerState.Instance.triggerFriendsUpdate();

			}
		}
	}
}
