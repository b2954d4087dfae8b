/*
 * After the base processing, applies the received attributes to the game server state: a null
 * command list makes them the default attributes, otherwise every listed command gets the same
 * attributes in list order.
 */
using Game.Shared.Command;

namespace Game {
    class ClientResponseSettingsCommandAttributes : ResponseSettingsCommandAttributes {

        public ClientResponseSettingsCommandAttributes() : base() {
        }
        
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            base.internalProcess(player, additionalMetricsData);

            if (commandList == null) {
                GameServerState.Instance.internalSetDefaultAttributes(attributes);
            } else {
                for (int i = 0; i < commandList.Count; i++)
                {
                    GameServerState.Instance.internalSetCommandAttributes(commandList[i], attributes);
                }
            }
        }
    }
}
