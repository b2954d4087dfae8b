/*
 * Client side of the escrow collect command: after the shared processing it shows a HUD notice for
 * the inventory change, but only when a front-end HUD exists.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
    public class ClientGameEscrowCollect : GameEscrowCollect
    {
        public ClientGameEscrowCollect(ServerTime when, int databaseId, int count) : base(when, databaseId, count)
        {
        }

		public ClientGameEscrowCollect() : base()
        {
        }

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);

            // Returns with no UI work when there is no UIManager or HUD, or when the state is not
            // for the front end; the base processing has already run either way.
            if (UIManager.Instance == null || UIManager.Instance.hud == null || !GameServerStateBase.isForFrontEnd)
            {
				return;
            }

            // The sign of count picks the notice: positive shows a gain, negative shows a removal,
            // and zero shows nothing.
            if (count > 0)
            {
                UIManager.Instance.hud.ItemGained(null, new InventoryEntity(databaseId, count), false, null);
            }
            else if (count < 0)
            {
                UIManager.Instance.hud.ItemRemoved(new InventoryEntity(databaseId, count));
            }
        }
    }
}
