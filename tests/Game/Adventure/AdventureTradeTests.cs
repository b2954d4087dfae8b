using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Market;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The airship help commands. Airship orders and friends' help requests come from the game server (ResponseOrderCreation,
    /// the friend's market), so offline only the refusals run.
    /// </summary>
    [Collection("Engine")]
    public class AdventureTradeTests
    {
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static ServerCommand.ValidationCode Validate(ServerCommand command)
        {
            Server.applyOffer(command, Server.findBestOffer(command, false));
            return Server.commandValidate(command);
        }

        /// <summary>
        /// Help is collected only once a friend assisted, and a friend's request is filled only with
        /// the items it asks for.
        /// </summary>
        [Theory]
        [InlineData("collect help nobody gave", ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)]
        [InlineData("help a friend without the items", ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)]
        public void AirshipHelpIsRefused(string situation, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            Quest quest = Player.getActiveQuests().First(q => q.getStaticQuest().getDatabaseID() == 900);
            ServerCommand command;
            switch (situation)
            {
                case "collect help nobody gave":
                    command = Server.orderCollectHelp(quest);
                    break;
                default:
                    command = Server.orderHelpFriend(new MarketOwner("friend", "Friend"), new MarketListing(1, 23, 2, 40, 0));
                    break;
            }
            Assert.Equal(expected, Validate(command));
        }
    }
}
