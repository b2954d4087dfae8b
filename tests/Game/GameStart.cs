using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Starts the game as the host does: the host's setup in a run folder, then frames until the
    /// load screen reports the load complete.
    /// </summary>
    public static class GameStart
    {
        public const int MaxFrames = 3000;

        // One run folder for the test process: the game registers its save pack's folder once per
        // process (GameServerState's static constructor), as it runs once per install.
        static readonly string RunFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Environment.ProcessId);

        // A player past the intro tutorial, saved once per process by the first offline start that
        // plays it; a new start offline begins from a copy of it.
        static readonly string PastTutorial = Path.Combine(Path.GetTempPath(), "game-test-past-tutorial-" + Environment.ProcessId);

        static bool booted, started;

        /// <summary>
        /// Boots on the saved state of runFolder (the folder a previous Boot returned), or on an
        /// emptied run folder when null, as a first start; returns the folder. A player who has not
        /// finished the intro tutorial plays it through first, as a new player does (offline, a new
        /// start begins from a copy of the first player who did), and one who starts on the star
        /// chart goes home; unless atStart asks to stay where the start shows. A start that waits
        /// on the player (atStart) runs only until waitsOn holds.
        /// </summary>
        public static string Boot(string runFolder = null, bool atStart = false, Func<bool> waitsOn = null)
        {
            bool restart = started;
            Quit();
            bool fresh = runFolder == null;
            if (fresh && Directory.Exists(RunFolder))
            {
                Directory.Delete(RunFolder, true);
            }
            runFolder = RunFolder;
            if (fresh && !atStart && !ServerSettings.serverEnabled && Directory.Exists(PastTutorial))
            {
                Copy(PastTutorial, RunFolder);
            }
            booted = started = true;
            MainGameHost.Setup(runFolder);
            // A new start of the program also reads the per-user setting that makes the game play
            // online, in GameServerState's static initializer.
            Game.GameServerState.disableServer = !ServerSettings.serverEnabled;
            if (waitsOn != null)
            {
                Engine.LoadScene(MainGameHost.SceneName);
            }
            Assert.True(waitsOn != null ? Engine.RunUntil(waitsOn, MaxFrames) : MainGameHost.Boot(MaxFrames, null), "the game did not finish loading");
            if (restart)
            {
                // A new start of the program runs InputManager's static constructor again, which
                // hooks its per-frame tick into an updater object (the reset destroyed the old).
                InputManager.Reset();
                UnityCommon.Util.StaticUpdater.Add("Input", InputManager.Tick);
            }
            if (!atStart && !Game.GameServerState.Instance.getPlayerTutorialComplete(null))
            {
                // The tutorial's completion is sent by the start after its quest is collected.
                PlayIntroTutorial();
                Boot(runFolder, true);
                Assert.True(Engine.RunUntil(() => Game.GameServerState.Instance.getPlayerTutorialComplete(null), 600), "the tutorial was not completed");
                if (!ServerSettings.serverEnabled && !Directory.Exists(PastTutorial))
                {
                    Quit();
                    Copy(RunFolder, PastTutorial);
                    return Boot();
                }
            }
            else if (!atStart)
            {
                // A player past the tutorial starts on the star chart while the day has a spin; the
                // player goes home from its context bar.
                Func<Grid> grid = () => UnityEngine.Object.FindObjectOfType<Grid>();
                Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<ZodiacMiniGame>() != null || grid() != null, 600), "the start shows neither the star chart nor the island");
                if (UnityEngine.Object.FindObjectOfType<ZodiacMiniGame>() != null)
                {
                    Assert.True(Engine.RunUntil(() => !Prime31.TransitionKit.TransitionKit.instance.waitingForDelegate, 600), "the star chart does not show");
                    Production.Press("ContextButton_Zodiac_GoHome");
                    Assert.True(Engine.RunUntil(() => grid() != null && grid().GridEntitiesLoaded, 600), "the star chart does not go home");
                }
                // The island's tutorial launcher holds input off until it finds no tutorial to play
                // and enables the context bar.
                Assert.True(Engine.RunUntil(() => !UIManager.Instance.hud.contextbar_.Disabled, 600), "the island takes no finger");
            }
            return runFolder;
        }

        static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        /// <summary>
        /// Ends the running game as the program's end does: the engine quits (the game's quit
        /// handlers run, its save among them), then the game's state is dropped as the game's own
        /// reset does (ResetHelper calls OnReset), with the singletons' quitting mark as a new
        /// start of the program has it, so the next start reads the saves as a new start does.
        /// </summary>
        public static void Quit()
        {
            if (!booted)
            {
                return;
            }
            booted = false;
            Engine.Quit();
            typeof(UnityCommon.Singleton.SingletonBehaviourBase).GetField("applicationQuitting", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Engine.Reset();
            Game.GameServerState.Instance.OnReset();
        }

        /// <summary>
        /// Plays the intro tutorial through a player's taps; atStep sees each step as it waits for
        /// its tap: the Noggin's banner next, the store button, a drag of the store's Mossback onto
        /// the island, off its centre, and the context bar's confirm, the goals button; then the goals
        /// menu's collect of the tutorial's quest.
        /// </summary>
        public static void PlayIntroTutorial(Action<TutorialBase> atStep = null)
        {
            HUDScript hud = UIManager.Instance.hud;
            TutorialMenu menu = null;
            TutorialBase step = null;
            Func<bool> shown = delegate
            {
                menu = UIManager.Instance.GetComponentInChildren<TutorialMenu>();
                step = hud.Tutorial == null ? null : hud.Tutorial.GetComponentsInChildren<TutorialBase>().LastOrDefault();
                return step != null && menu.bannerWindow.activeSelf && menu.bannerLabel.text.Length > 0;
            };

            Assert.True(Engine.RunUntil(shown, 600), "no tutorial step shows");
            Assert.IsType<TutorialNoggin>(step);
            atStep?.Invoke(step);
            menu.bannerNextButton.SendMessage("OnClick");

            Assert.True(Engine.RunUntil(() => shown() && step is TutorialStoreMonsterIntro, 300), "the store step does not show");
            atStep?.Invoke(step);
            Production.Press("ContextButton_Shop");

            Assert.True(Engine.RunUntil(() => shown() && step is TutorialStoreMonster, 300), "the store's monster step does not show");
            BladeMenuScript store = UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>();
            // The store opens on its monster tab before the step watches its tabs: the player
            // looks at the structures, where the step points back at the monster tab, and taps it.
            store.structureTab.gameObject.SendMessage("OnClick");
            Frames(2);
            store.monsterTab.gameObject.SendMessage("OnClick");
            // The monster tab shows with every entry but Mossback's locked (its collider off).
            Func<BladeEntryGameEntity, bool> touchable = e => e.objectSprite.GetComponent<BoxCollider>().enabled;
            Assert.True(Engine.RunUntil(() => store.table.GetComponentsInChildren<BladeEntryGameEntity>().Count(touchable) == 1, 300), "the store does not single out Mossback");
            atStep?.Invoke(step);
            BladeEntryGameEntity mossback = store.table.GetComponentsInChildren<BladeEntryGameEntity>().Single(touchable);
            Assert.Equal("Mossback", mossback.EntityStatic.name);
            // The store's entries sit left of the island's centre, where the store puts Mossback
            // once it is dragged 100 pixels across; it is moved off the centre before its confirm.
            Vector2 to = new Vector2(Screen.width / 2, Screen.height / 2);
            // The finger holds on the island until the store has closed.
            Drag(mossback.objectSprite.gameObject, to - new Vector2(120, 0), to, () => UIManager.Instance.TopMenu() == null);
            Production.DragMovingTo(UnityEngine.Object.FindObjectOfType<Grid>(), 16, 5);
            Production.Press("ContextButton_Confirm");

            Assert.True(Engine.RunUntil(() => shown() && step is TutorialToDoListIntro && hud.goalsButton.activeInHierarchy, 300), "the goals step does not show");
            atStep?.Invoke(step);
            hud.goalsButton.SendMessage("OnClick");
            Assert.True(Engine.RunUntil(() => hud.Tutorial == null, 300), "the tutorial does not end");

            // The goals menu lists the tutorial's quest done: its reward is collected, and the menu closed.
            GoalMenuScript goals = UIManager.Instance.TopMenu().GetComponent<GoalMenuScript>();
            Func<QuestListEntryScript> entry = () => goals.grid.GetComponentsInChildren<QuestListEntryScript>(true)
                .FirstOrDefault(e => e.getQuest() != null && e.getQuest().getStaticQuest().name == "tutorial_buy_monster");
            Assert.True(Engine.RunUntil(() => entry() != null && entry().collectRewardButton.gameObject.activeSelf, 300), "the tutorial's quest cannot be collected");
            entry().collectRewardButton.SendMessage("OnClick");
            Frames(2);
            goals.closeButton.SendMessage("OnClick");
            Frames(2);
        }

        /// <summary>
        /// A finger presses a widget at from and drags it to to, a third of the way each frame, and
        /// lifts once held holds: NGUI sends the widget OnPress, OnDrag with each move, and OnPress
        /// on release, while the widget is still shown.
        /// </summary>
        public static void Drag(GameObject widget, Vector2 from, Vector2 to, Func<bool> held)
        {
            Input.SetTouch(from);
            Frames(1);
            widget.SendMessage("OnPress", true);
            Vector2 at = from;
            for (int i = 1; i <= 3; i++)
            {
                Vector2 next = Vector2.Lerp(from, to, i / 3f);
                Input.SetTouch(next);
                Frames(1);
                if (widget != null && widget.activeInHierarchy)
                {
                    widget.SendMessage("OnDrag", next - at);
                }
                at = next;
            }
            Assert.True(Engine.RunUntil(held, 300), "the drag did not take");
            Input.SetTouch(null);
            Frames(1);
            if (widget != null && widget.activeInHierarchy)
            {
                widget.SendMessage("OnPress", false);
            }
            Frames(2);
        }

        public static void Frames(int count)
        {
            Engine.RunFrames(count);
        }
    }
}
