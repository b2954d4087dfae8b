// Stand-in for the game server's answers to a player's own requests: daily goals, star chart
// boards, purchase verification, redemption (referral) codes and logout.
using System.Collections.Generic;
using System.IO;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;
using MailSystem;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        partial void AddPlayerAnswers()
        {
            commandAnswers[GameRequestQuests.commandCode] = RequestQuests;
            commandAnswers[GameBonusNewBoard.commandCode] = NewBoard;
            commandAnswers[GameVerifyPurchase.commandCode] = VerifyPurchase;
            commandAnswers[ServerRedemptionCodeCheck.commandCode] = CheckRedemptionCode;
            commandAnswers[ServerRedemptionCode.commandCode] = Redeem;
            commandAnswers[GameLogout.commandCode] = (account, command) => new ResponseGameLogout(command.When);
        }

        /// <summary>
        /// The shared quest code makes no daily goals (QuestManagerBase.createDailyQuest is empty),
        /// so the answer carries none; a replaced goal (GameReplaceDailyQuest) gets no answer, as
        /// ResponseReplaceDailyQuest carries a new goal.
        /// </summary>
        ServerCommand RequestQuests(Account account, ServerCommand command)
        {
            return new ResponseRequestQuests(new List<Quest>(), command.When);
        }

        /// <summary>
        /// A new star chart board as the client's offline branch makes it (bonusNewBoard): the
        /// board asked for, or the free board of the day, lasting until its window ends.
        /// </summary>
        ServerCommand NewBoard(Account account, ServerCommand command)
        {
            int databaseId = command.toJson().getInt("item");
            SpinnerBoardProgress board = new SpinnerBoardProgress(new RNG(), databaseId != 0 ? databaseId : SpinnerBoardStaticBase.GetAssociatedFreeBoard(command.When));
            EventTimer window = board.getStaticData().getBoardTimer(command.When);
            board.setBoardExpiry(window != null ? window.endTime() : ServerTime.InvalidTime());
            return new ResponseBonusNewBoard(command.When, board);
        }

        /// <summary>
        /// No store takes payments here: no receipt is ever paid for, so none verifies, nothing is
        /// granted and the store may drop it.
        /// </summary>
        ServerCommand VerifyPurchase(Account account, ServerCommand command)
        {
            return new ResponseVerifyPurchase(false, true, "PURCHASE_FAILED_MESSAGE", ((GameVerifyPurchase)command).receipt, null, command.When);
        }

        ServerCommand CheckRedemptionCode(Account account, ServerCommand command)
        {
            string code = command.toJson().getString("redemption_code");
            return new ResponseRedemptionCodeCheck(command.When, code, ReferralGifts(account, code));
        }

        /// <summary>
        /// A redeemed referral code's gifts arrive as a mail in the player's mailbox.
        /// </summary>
        ServerCommand Redeem(Account account, ServerCommand command)
        {
            string code = command.toJson().getString("redemption_code");
            List<InventoryEntity> gifts = ReferralGifts(account, code);
            if (gifts.Count > 0)
            {
                JsonArrayBuilder attachments = GameServerState.getJsonFactory().createArrayBuilder();
                for (int i = 0; i < gifts.Count; i++)
                {
                    attachments.add(new Attachment(gifts[i].getDatabaseID(), string.Empty, (int)gifts[i].getCount(), 1, 0, 0, 0, 0).toJson().add("id", i.ToString()));
                }
                JsonObject mail = GameServerState.getJsonFactory().createObjectBuilder()
                    .add("key", "referral-" + code).add("sender_id", "referral").add("sender_name", code)
                    .add("message", "REFERRAL_REWARD").add("title", "REFERRAL_REWARD")
                    .add("auto_collect", false).add("collected", false).add("viewed", false).add("platform", 0)
                    .add("start_time", command.When.getLong()).add("end_time", 0L).add("entities", attachments).build();
                PlayerState player = new PlayerState(rules.getClientVersion(), account.state);
                player.mailbox.addMail(new Mail(rules.getDataFormatVersion(), mail));
                account.state = player.toJson();
            }
            return null;
        }

        /// <summary>
        /// The codes held are the players' own friend codes: another player's gives the gifts kept
        /// in referral/gifts.json in the accounts folder ({"gifts": [[item, count], ...]}, as
        /// ResponseRedemptionCodeCheck carries them); any other code gives nothing.
        /// </summary>
        List<InventoryEntity> ReferralGifts(Account account, string code)
        {
            string gifts = Path.Combine(accounts.Folder, "referral", "gifts.json");
            foreach (string file in Directory.GetFiles(accounts.Folder, "*.json"))
            {
                JsonObject other = JsonReader.createReader(File.ReadAllText(file)).readObject();
                if (code == other.getString("friend_code") && other.getString("user") != account.userId && File.Exists(gifts))
                {
                    return InventoryEntityBase.jsonArrayToList(0, JsonReader.createReader(File.ReadAllText(gifts)).readObject().getJsonArray("gifts"));
                }
            }
            return new List<InventoryEntity>();
        }
    }
}
