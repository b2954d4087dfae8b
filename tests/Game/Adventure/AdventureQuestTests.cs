/*
 * Each test boots a fresh game and then drives the quest system the way a player would. Server
 * commands craft Planks in the Workshop, and daily goals are injected as the server's answer to a
 * quest request. UI objects receive OnClick messages, frames are advanced so the menus can react,
 * and the tests then check the player's inventory, active quests and collected quests. Every
 * helper reads the GameServerState singleton, so the tests share engine state; the xUnit
 * collection "Engine" keeps them from running in parallel.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Quests, daily goals and achievements, through the goal menu (QuestMenuManager,
    /// GoalMenuScript, QuestListEntryScript, AchievementListEntry) and the quest commands.
    /// </summary>
    [Collection("Engine")]
    public class AdventureQuestTests
    {
        /// <summary>
        /// Both properties read the singleton on every access rather than caching it, so they
        /// follow whichever instance is current after each GameStart.Boot.
        /// </summary>
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static Quest ActiveQuest(int id)
        {
            // Gives null when the player holds no active quest with that id. The first test relies
            // on this to prove quest 900 is gone after collecting.
            return Player.getActiveQuests().FirstOrDefault(q => q.getStaticQuest().getDatabaseID() == id);
        }

        static WorldEntity Owned(int databaseId)
        {
            // First throws if the player owns no instance item with that database id, so a missing
            // Workshop fails the test here.
            return Player.getInstanceItems().First(e => e.getEntityDatabaseID() == databaseId);
        }

        static void Execute(ServerCommand command)
        {
            // The best offer is applied before validation and execution. Validation must return
            // SUCCESS, otherwise the helper fails the test before executing the command.
            Server.applyOffer(command, Server.findBestOffer(command, false));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(command));
            Server.commandExecute(command);
        }

        /// <summary>
        /// Crafts one Plank in the Workshop: queue, let the recipe's minute pass, collect.
        /// </summary>
        static void CraftPlank()
        {
            Entity workshop = (Entity)Owned(303);
            Execute(Server.craftQueueAdd(workshop, Server.getStaticData().recipe(500)));
            // The recipe takes one minute, so 61 seconds of cheat time puts the craft just past
            // its end; one frame then runs before the collect command is validated.
            Player.cheatTime += 61;
            GameStart.Frames(1);
            Execute(Server.craftQueueCollect(workshop));
        }

        static GoalMenuScript OpenGoalMenu()
        {
            // A tap on the HUD's goals button.
            GameStart.Frames(1);
            // The goals button is tapped by sending it OnClick. Five frames are then advanced
            // before TopMenu is expected to hold the GoalMenuScript.
            UIManager.Instance.hud.goalsButton.SendMessage("OnClick");
            GameStart.Frames(5);
            return UIManager.Instance.TopMenu().GetComponent<GoalMenuScript>();
        }

        static T Entry<T>(GoalMenuScript menu, int questId) where T : GoalListEntry
        {
            // The search includes inactive children and skips entries without a quest. First
            // throws if no entry in the grid carries the requested quest id.
            return menu.grid.GetComponentsInChildren<T>(true).First(e => e.getQuest() != null && e.getQuest().getStaticQuest().getDatabaseID() == questId);
        }

        [Fact]
        public void CollectingADoneQuestFromTheGoalMenuPaysItsRewardAndStartsTheNextOne()
        {
            GameStart.Boot();
            Assert.False(ActiveQuest(900).IsDone);
            CraftPlank();
            // Crafting a single Plank is enough to finish quest 900.
            Assert.True(ActiveQuest(900).IsDone);
            long coins = Player.getInventory().count(GameServerStateBase.CoinsID());
            long xp = Player.getInventory().count(GameServerStateBase.XPID());

            GoalMenuScript menu = OpenGoalMenu();
            QuestListEntryScript entry = Entry<QuestListEntryScript>(menu, 900);
            // For a finished quest, the collect button is active in its list entry.
            Assert.True(entry.collectRewardButton.gameObject.activeSelf);
            // Clicking the entry itself opens the quest's details and collects nothing; the
            // rewards are only paid later through collectRewardButton.
            entry.SendMessage("OnClick");
            GameStart.Frames(1);
            QuestDetailScript details = UIManager.Instance.TopMenu().GetComponent<QuestDetailScript>();
            Assert.Equal("First Plank", details.questName.text);
            Assert.Equal("Craft a Plank in the Workshop", details.fullDescription.text);
            Social.Click(details, "Close");
            GameStart.Frames(1);

            entry = Entry<QuestListEntryScript>(menu, 900);
            entry.collectRewardButton.SendMessage("OnClick");
            GameStart.Frames(2);

            // Collecting quest 900 pays 100 coins and 10 XP. The quest then moves from the active
            // list to the collected ids, and quest 901 becomes active.
            Assert.Equal(coins + 100, Player.getInventory().count(GameServerStateBase.CoinsID()));
            Assert.Equal(xp + 10, Player.getInventory().count(GameServerStateBase.XPID()));
            Assert.Null(ActiveQuest(900));
            Assert.Contains(900, Player.getCollectedQuests());
            Assert.NotNull(ActiveQuest(901));
        }

        [Fact]
        public void CollectingAnAchievementFromTheAchievementListPaysItsReward()
        {
            GameStart.Boot();
            // Five crafted Planks finish achievement 952.
            for (int i = 0; i < 5; i++)
            {
                CraftPlank();
            }
            Quest crafter = Player.getActiveAchievements().First(q => q.getStaticQuest().getDatabaseID() == 952);
            Assert.True(crafter.IsDone);
            long coins = Player.getInventory().count(GameServerStateBase.CoinsID());

            GoalMenuScript menu = OpenGoalMenu();
            menu.achievementsButton.SendMessage("OnClick");
            GameStart.Frames(5);
            Entry<AchievementListEntry>(menu, 952).collectButton.SendMessage("OnClick");
            GameStart.Frames(2);

            // Achievement 952 pays 300 coins and leaves the active achievements once collected.
            Assert.Equal(coins + 300, Player.getInventory().count(GameServerStateBase.CoinsID()));
            Assert.DoesNotContain(crafter, Player.getActiveAchievements());
            Assert.Contains(952, Player.getCollectedQuests());

            // The quests tab lists the quests again.
            menu.questsButton.SendMessage("OnClick");
            GameStart.Frames(5);
            // After returning from the achievements tab, the grid again holds quest entries, such
            // as the one for 902.
            Assert.NotNull(Entry<QuestListEntryScript>(menu, 902));
        }

        /// <summary>
        /// Daily goals are generated by the game server and arrive in its answer to the daily
        /// request (QuestMenuManager sends GameRequestQuests; offline nothing answers). Here the
        /// answer carries one generated goal, built as the game builds generated quests.
        /// </summary>
        static Quest ReceiveDailyQuest()
        {
            Quest quest = DailyQuest();
            // The goal arrives as a ClientResponseRequestQuests carrying the server's current
            // time, the same path a real daily answer would take.
            Server.commandExecute(new ClientResponseRequestQuests(new List<Quest> { quest }, Server.getTime()));
            return quest;
        }

        /// <summary>
        /// A generated daily goal (craft three Planks for 200 coins), built as the game builds them.
        /// </summary>
        internal static Quest DailyQuest()
        {
            QuestGoalBase goal = new QuestGoal2();
            goal.eventName = QuestEventName.CRAFT_ITEM;
            goal.eventOperator = QuestGoalBase.OperatorType.OpEqual;
            // The goal needs three CRAFT_ITEM events that match value 20 under OpEqual; one Plank
            // craft therefore leaves it unfinished.
            goal.value = 20;
            goal.count.type = QuestGoalBase.CounterType.Count;
            goal.count.count = 3;
            QuestStatic daily = QuestStatic.Create();
            // Generated goals carry database id -1, and the tests use that id to find the goal's
            // entry in the menu.
            daily.setDatabaseID(-1);
            daily.goals.goalType = QuestGoalBase.GoalType.BooleanAND;
            daily.goals.set(new List<QuestGoalBase> { goal });
            daily.rewards = new List<InventoryEntity> { new InventoryEntity(GameServerStateBase.CoinsID(), 200) };
            return Quest.Create(daily);
        }

        /// <summary>
        /// The details of a goal with two sub-goals show each sub-goal's own progress: after one
        /// crafted item, the crafting row is ticked and the market row is not.
        /// </summary>
        [Fact]
        public void QuestDetailsShowEachSubGoalsOwnProgress()
        {
            GameStart.Boot();
            QuestStatic daily = DailyQuest().getStaticQuest();
            QuestGoalBase craft = daily.goals.get(0);
            // OpAny with a count of 1 lets any single craft finish this sub-goal, so one
            // CraftPlank completes it while the market sub-goal stays open.
            craft.eventOperator = QuestGoalBase.OperatorType.OpAny;
            craft.count.count = 1;
            QuestGoalBase sell = new QuestGoal2();
            sell.eventName = QuestEventName.MARKET_AD_SELL;
            sell.eventOperator = QuestGoalBase.OperatorType.OpAny;
            sell.count.type = QuestGoalBase.CounterType.Count;
            sell.count.count = 1;
            daily.goals.goalType = QuestGoalBase.GoalType.CompleteAll;
            daily.goals.set(new List<QuestGoalBase> { craft, sell });
            // The altered static quest is injected directly here, because ReceiveDailyQuest would
            // build an unchanged one.
            Server.commandExecute(new ClientResponseRequestQuests(new List<Quest> { Quest.Create(daily) }, Server.getTime()));
            CraftPlank();

            Entry<QuestListEntryScript>(OpenGoalMenu(), -1).SendMessage("OnClick");
            GameStart.Frames(1);
            QuestEntryObjectiveScript[] rows = UIManager.Instance.TopMenu().GetComponentsInChildren<QuestEntryObjectiveScript>(true);
            Assert.Equal(2, rows.Length);
            // The checks assume rows appear in goal order: row 0 is the craft sub-goal and row 1
            // is the sell sub-goal.
            Assert.True(rows[0].objectiveToggle.value);
            Assert.False(rows[1].objectiveToggle.value);
        }

        [Fact]
        public void ReplacingADailyGoalCostsFiveDiamondsAndRemovesIt()
        {
            GameStart.Boot();
            Quest daily = ReceiveDailyQuest();
            Assert.Contains(daily, Player.getActiveQuests());
            long diamonds = Player.getInventory().count(GameServerStateBase.DiamondsID());

            QuestListEntryScript entry = Entry<QuestListEntryScript>(OpenGoalMenu(), -1);
            // For a daily goal the list entry shows a cancel button, which asks for confirmation
            // before replacing the goal.
            Assert.True(entry.dailyCancelButton.gameObject.activeSelf);
            entry.dailyCancelButton.SendMessage("OnClick");
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(2);

            // Replacing the goal costs exactly 5 diamonds and removes the goal from the active
            // quests.
            Assert.Equal(diamonds - 5, Player.getInventory().count(GameServerStateBase.DiamondsID()));
            Assert.DoesNotContain(daily, Player.getActiveQuests());
        }

        /// <summary>
        /// An unfinished quest offers no collect button and its collect command is refused; a
        /// quest the player does not hold is invalid; only generated (daily) quests can be
        /// replaced.
        /// </summary>
        [Theory]
        [InlineData("collect unfinished", ServerCommand.ValidationCode.QUEST_INCOMPLETE)]
        [InlineData("collect unknown", ServerCommand.ValidationCode.QUEST_INVALID)]
        [InlineData("replace story quest", ServerCommand.ValidationCode.QUEST_IS_NOT_GENERATED)]
        public void QuestCommandsRefuse(string action, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            // At boot, 902 is an active story quest that is not yet finished, so it can be used
            // for all three refusals.
            Quest rock = ActiveQuest(902);
            ServerCommand command;
            switch (action)
            {
                case "collect unfinished":
                    // The command is built first; in this case the test also checks that the menu
                    // hides the collect button for the unfinished quest.
                    command = Server.questCollect(rock);
                    QuestListEntryScript entry = Entry<QuestListEntryScript>(OpenGoalMenu(), 902);
                    Assert.False(entry.collectRewardButton.gameObject.activeSelf);
                    break;
                case "collect unknown":
                    // The player holds no quest 951, so collecting it is QUEST_INVALID.
                    command = new GameQuestCollect(Server.getTime(), 951);
                    break;
                default:
                    command = Server.replaceQuest(rock);
                    break;
            }
            // Unlike Execute, this only compares the validation code with the expected one and
            // never executes the command.
            Server.applyOffer(command, Server.findBestOffer(command, false));
            Assert.Equal(expected, Server.commandValidate(command));
        }
    }
}
