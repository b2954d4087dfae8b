/*
 * Runs the star-chart minigame screen: Start pushes the star-chart menu and shows the player's
 * active board, and when no board exists, or the loaded one is already complete, it asks the
 * server state for a new one. Context-bar clicks, player-state syncs and board-update events all
 * lead back to DisplayActiveChart, which restarts a single coroutine so that only the latest
 * request builds the chart. Collecting a reward fades to the zodiac island and spawns the prize on
 * its grid for the player to place, and the collect command is validated and executed only once
 * the placement is confirmed. GoHome and GoToZodiacIsland both destroy this object before loading
 * an island, and OnDestroy removes every handler that Awake and DisplayChartCo add.
 */
using System.Collections;
using UnityEngine;
using Prime31.TransitionKit;

public class ZodiacMiniGame : MonoBehaviour
{
	/// <summary>
	/// Holds the board progress last passed to DisplayChart, and stays null until a chart has been
	/// requested.
	/// </summary>
	public Game.SpinnerBoardProgress SpinnerBoardProgress {
		get {
			return spinnerBoardProgress;
		}
	}

	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.ContextStatic idleContext;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.ContextStatic expiredChartContext;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.ContextButtonStatic rollDiceButton;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.ContextButtonStatic goHomeButton;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.ContextButtonStatic buyButton;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Camera chartCamera;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Color transitionFadeColor;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.SpinnerBoardStatic testSpinnerBoard;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public ZodiacStarChart zodiacStarChart;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Game.MonsterStatic tempCreateMonster;
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public Animator revealAnimation;
    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    public TutorialSet starChartTutorialSet;
	/// <summary>
	/// GoHome loads this island, and when it is unset it falls back to the player's core island.
	/// </summary>
	public Game.IslandStatic returnTo;

	
	Game.Shared.RNG rng;
	ZodiacStarChartMenuScript zodiacMenu;
	/// <summary>
	/// Handle to the running DisplayChartCo, so a new DisplayChart call can stop a load that is
	/// still pending before it starts its own.
	/// </summary>
	Coroutine starChartLoadCo;
	Game.SpinnerBoardProgress spinnerBoardProgress;
	Coroutine displayActiveChartCo;

	/// <summary>
	/// The old chart is unsubscribed before it is destroyed so it can no longer call back into this
	/// object. The progress field must be stored before DefaultContext runs, because that method
	/// reads it to choose between the expired and idle contexts.
	/// </summary>
	public void DisplayChart(Game.SpinnerBoardProgress spinnerBoardProgress) {
		if (zodiacStarChart != null) {
			zodiacStarChart.StarChartComplete -= new ZodiacStarChart.StarChartCompleteDelegate(zodiacStarChart_StarChartComplete);
			zodiacStarChart.StarChartRewardCollect -= new ZodiacStarChart.StarChartRewardCollectDelegate(zodiacStarChart_StarChartRewardCollect);
			Destroy(zodiacStarChart.gameObject);
		}
		this.spinnerBoardProgress = spinnerBoardProgress;

		if (UIManager.Instance != null) {
			UIManager.Instance.hud.contextbar_.QueueContext(zodiacMenu.gameObject, null, DefaultContext());
		}

		if (starChartLoadCo != null) {
			StopCoroutine(starChartLoadCo);
		}
		starChartLoadCo = StartCoroutine(DisplayChartCo(spinnerBoardProgress));
	}

	public IEnumerator DisplayChartCo(Game.SpinnerBoardProgress spinnerBoardProgress) {
		// Waits one frame before touching server state or loading the prefab.
		yield return new WaitForEndOfFrame();

		Game.GameServerState.Instance.checkInvisibleQuests();

		// Loads the chart prefab named by the board's static data, and the yield suspends until
		// the request has a result.
		DLC.WaitForObjLoadRequest<GameObject> r = new DLC.WaitForObjLoadRequest<GameObject>(spinnerBoardProgress.getStaticData().InstancePrefab);
		yield return r;

		// The instance is parented here and its local transform is reset, so the chart sits at
		// this object's origin with unit scale.
		GameObject starChartObj = Instantiate(r.Result) as GameObject;
		starChartObj.transform.SetParent(transform);
		starChartObj.transform.localPosition = Vector3.zero;
		starChartObj.transform.localRotation = Quaternion.identity;
		starChartObj.transform.localScale = Vector3.one;
		zodiacStarChart = starChartObj.GetComponent<ZodiacStarChart>();
		zodiacStarChart.Init(this.GetComponentInChildren<Camera>(), spinnerBoardProgress);
        // A chart that is already complete gets no event wiring and no tutorial, and a replacement
        // board is requested instead.
        if (zodiacStarChart.IsComplete)
        {
            RequestNewBoard();
        }
        else
        {
			zodiacStarChart.StarChartComplete += new ZodiacStarChart.StarChartCompleteDelegate(zodiacStarChart_StarChartComplete);
			zodiacStarChart.StarChartRewardCollect += new ZodiacStarChart.StarChartRewardCollectDelegate(zodiacStarChart_StarChartRewardCollect);
			zodiacMenu.SetStarChart (zodiacStarChart);

            // The tutorial is launched only for the player's own charts and is skipped while
            // visiting.
            if (!Game.GameServerState.Instance.isVisiting())
                UIManager.Instance.hud.LaunchTutorial(starChartTutorialSet);
        }
	}

	/// <summary>
	/// Menus are popped first, and the island load in GoHomeCo runs as the transition's
	/// loadCoroutine while the screen is faded.
	/// </summary>
	public void GoHome() {
		UIManager.Instance.PopAll();
		UIManager.Instance.PopSpecificMenu(zodiacMenu.gameObject);
		FadeTransition transition = new FadeTransition();
		transition.OnTransitionStarted = () => {
			UIManager.Instance.hud.contextbar_.Hide();
			GameStateManager.Instance.SetInputEnabled(false);

			var transitionCamera = TransitionKit.instance.transitionKitCamera;
			// The extra 0.01 puts the transition camera just above the main camera, and copying
			// its culling mask while clearing nothing lets the fade draw over the current scene.
			transitionCamera.depth = Camera.main.depth + 0.01f;
			transitionCamera.cullingMask = Camera.main.cullingMask;
			transitionCamera.clearFlags = CameraClearFlags.Nothing;
		};
		transition.OnTransitionComplete = () => {
			GameStateManager.Instance.SetInputEnabled(true);
		};
		transition.fadeToColor = transitionFadeColor;
		transition.loadCoroutine = GoHomeCo();
		TransitionKit.instance.transitionWithDelegate(transition);
	}

	/// <summary>
	/// Picks expiredChartContext once the stored board's expiry has passed and idleContext
	/// otherwise. It then refreshes the buy button icon from the active player's board, which is
	/// looked up again here instead of taken from the field, and only when that board has exactly
	/// one prize.
	/// </summary>
	public Game.ContextStatic DefaultContext() {
		Game.ContextStatic retVal = null;
		if (IsChartExpired(spinnerBoardProgress)) {
			retVal = expiredChartContext;
		} else {
			retVal = idleContext;
		}
		
		Game.SpinnerBoardProgress boardProgress = Game.GameServerState.Instance.getActivePlayer().getActiveBoardProgress();
		if (retVal != null && boardProgress != null) {
			Game.SpinnerBoardStatic chartStatic = boardProgress.getStaticData();
			if (chartStatic.prizes.Count == 1) {
				Game.EntityStatic finalRewardStatic = Game.GameServerState.Instance.getStaticData().getItemByID(chartStatic.prizes[0].prizeId);
				if (finalRewardStatic != null) {
					// Cancels any icon load still pending from an earlier call so that it cannot
					// overwrite the icon set now. A monster prize shows its egg sprite at once,
					// and any other item loads its icon asynchronously.
					alphaSpriteLoader.cancelLoad();
					if (finalRewardStatic is Game.MonsterStatic) {
						buyButton.Icon = ((Game.MonsterStatic)finalRewardStatic).Egg;
					} else {
						alphaSpriteLoader.load(this, finalRewardStatic.IconRef, (AlphaSprite x) => buyButton.Icon = x);
					}
				}
			}
		}
		return retVal;
	}

	protected AlphaSpriteLoader alphaSpriteLoader = new AlphaSpriteLoader();

	/// <summary>
	/// Runs as the transition's load step. The destroy comes first, and the island ID comes from
	/// returnTo or, when that is unset, from the player's core island.
	/// </summary>
	IEnumerator GoHomeCo() {
		Object.Destroy(gameObject);
		yield return GameStateManager.Instance.LoadIslandCo(returnTo != null ? returnTo.getDatabaseID() : (Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId()), true);
	}

	/// <summary>
	/// Makes sure the player owns the zodiac island before loading it. When it is missing, an
	/// add-island command is built, priced with the best non-token offer, validated and executed.
	/// Any validation failure shows the INVALID_ISLAND error whatever code came back, and the
	/// island load below still runs.
	/// </summary>
	IEnumerator GoToZodiacIsland(bool showContextAfter) {
		int zodiacDatabaseId = Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID();
		if (!Game.GameServerState.Instance.hasIsland(zodiacDatabaseId)) {
			Game.Shared.Command.GameAddIsland addIslandCommand = Game.GameServerState.Instance.addIsland(zodiacDatabaseId);
			Game.Shared.Offer bestOffer = Game.GameServerState.Instance.findBestOffer(addIslandCommand, preferTokens: false);
			Game.GameServerState.Instance.applyOffer(addIslandCommand, bestOffer);
			Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(addIslandCommand);
			if (validationCode != Game.Shared.Command.ServerCommand.ValidationCode.NO_ERROR) {
				UIManager.Instance.DisplayNotification("ERROR_" + Game.Shared.Command.ServerCommand.ValidationCode.INVALID_ISLAND.ToString());
			} else {
				Game.GameServerState.Instance.commandExecute(addIslandCommand);
			}
		}
		// Closes the minigame menus and destroys this object before the zodiac island loads,
		// passing showContextAfter through to the load.
		UIManager.Instance.PopAll();
		UIManager.Instance.PopSpecificMenu(zodiacMenu.gameObject);
		Object.Destroy(gameObject);
		yield return GameStateManager.Instance.LoadIslandCo(Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID(), showContextAfter);
	}

	/// <summary>
	/// The reveal animation stays hidden until MonsterRevealCo turns it on.
	/// </summary>
	void Awake() {
		revealAnimation.gameObject.SetActive(false);

		// These three subscriptions are the ones OnDestroy removes.
		UIManager.Instance.hud.contextbar_.ContextButtonClicked += new ContextBarScript.ContextButtonClickedDelegate(contextbar_ContextButtonClicked);
		GameStateManager.Instance.PlayerStateSynced += new GameStateManager.PlayerStateSyncedDelegate(OnPlayerStateSynced);
		Game.GameServerState.Instance.StarChartBoardUpdated += new Game.GameServerState.StarChartBoardUpdatedDelegate(StarChartBoardUpdated);
	}

	void Start() {
		// The menu gets a reference back to this object so that its own actions can call into the
		// minigame.
		zodiacMenu = UIManager.Instance.PushMenu("menu_zodiac_star_charts").GetComponent<ZodiacStarChartMenuScript>();
		zodiacMenu.zodiacMinigame = this;
		zodiacMenu.Init();
		DisplayActiveChart();
		rng = new Game.Shared.RNG(Game.GameServerState.Instance.getPlayerServerRNG());
	}

    /// <summary>
    /// Asks for a new board with bonusNewBoard(0), using the best offer that does not prefer
    /// tokens. isValidCommand is only consulted when the validation code is not IS_RESPONSE, and it
    /// shows any error itself.
    /// </summary>
    void RequestNewBoard() {
        var command = Game.GameServerState.Instance.bonusNewBoard(0);
        Game.GameServerState.Instance.applyOffer(command, Game.GameServerState.Instance.findBestOffer(command, preferTokens: false));
        // Offline the board arrives as a response (ClientResponseBonusNewBoard), which validates as IS_RESPONSE.
        if (Game.GameServerState.Instance.commandValidate(command) == Game.Shared.Command.ServerCommand.ValidationCode.IS_RESPONSE || Game.GameServerState.Instance.isValidCommand(command, showError: true)) {
            Game.GameServerState.Instance.commandExecute(command);
        }
    }

	/// <summary>
	/// Restarting rather than stacking means several sync or update events in one frame produce a
	/// single chart load.
	/// </summary>
	void DisplayActiveChart() {
		if (displayActiveChartCo != null) {
			StopCoroutine(displayActiveChartCo);
		}
		displayActiveChartCo = StartCoroutine(DisplayActiveChartCo());
	}

	IEnumerator DisplayActiveChartCo() {
		yield return new WaitForEndOfFrame();

		// With no active board, a new one is requested and nothing is displayed in this pass.
		Game.SpinnerBoardProgress activeBoardProgress = Game.GameServerState.Instance.getActivePlayer().getActiveBoardProgress();
		if (activeBoardProgress == null) {
			var command = Game.GameServerState.Instance.bonusNewBoard(0);
			Game.GameServerState.Instance.applyOffer(command, Game.GameServerState.Instance.findBestOffer(command, preferTokens: false));

			Game.Shared.Command.ServerCommand.ValidationCode r = Game.GameServerState.Instance.commandValidate(command);
			// Accepts NO_ERROR or IS_RESPONSE. Unlike RequestNewBoard, any other code is dropped
			// without showing the player an error.
			if (r != Game.Shared.Command.ServerCommand.ValidationCode.NO_ERROR && r != Game.Shared.Command.ServerCommand.ValidationCode.IS_RESPONSE) {
				// Server error? Can't do much...
			} else {
				Game.GameServerState.Instance.commandExecute(command);
			}
		} else {
			DisplayChart(activeBoardProgress);
		}
	}
	
	/// <summary>
	/// Opens the buyout popup for the current board. On confirm, NO_ERROR collects the last slot
	/// with missing items bought, and a new board is requested from the success callback.
	/// INSUFFICIENT_CURRENCY opens the buy-currency screen, and any other code does nothing.
	/// Declining falls through to the skip-month confirmation.
	/// </summary>
	public void DisplayBoardBuyout() {
		GameObject a = UIManager.Instance.PushMenu("menu_popup_zodiac_buyout_confirmation", UIManager.Instance.frontPopupRoot);
		ZodiacBoardBuyoutConfirmation confirmation = a.GetComponent<ZodiacBoardBuyoutConfirmation>();
		confirmation.Init(spinnerBoardProgress.getStaticData());
		
		confirmation.SetCallback((confirmed) => {
			if (confirmed) {
				Game.Shared.Command.ServerCommand.ValidationCode r = Game.GameServerState.Instance.commandValidate(confirmation.Command);
				if (r == Game.Shared.Command.ServerCommand.ValidationCode.NO_ERROR) {
					// The final slot index is boardLength minus one, so a board of length 30
					// collects slot 29.
					CollectBoardReward(spinnerBoardProgress.getStaticData().getDatabaseID(), spinnerBoardProgress.getStaticData().boardLength - 1, true, () => {
						RequestNewBoard();
					});
				} else if (r == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
					UIManager.Instance.DisplayBuyCurrency("ERROR_"+r.ToString(), confirmation.Command);
				}
			} else {
				DisplaySkipMonthConfirmation();
			}
		});
	}
	
	public void DisplaySkipMonthConfirmation() {
		// The name shown is that of the prize on the board's final space, and it is left empty
		// when that space has no prize.
		Game.SpinnerBoardStatic board = spinnerBoardProgress.getStaticData();
		Game.InventoryEntity reward = board.locationPrize(board.boardLength - 1);
		
		string conf = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("CONFIRMATION_ZODIAC_SKIP_MONTH");
		conf = System.Text.RegularExpressions.Regex.Replace(conf, "{MONSTER_NAME}", reward != null ? UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(reward.getStaticData().getName()) : "");
		
		GameObject dialog = UIManager.Instance.DisplayConfirmation (conf);
		ConfirmationScript confirmation = dialog.GetComponent<ConfirmationScript>();
		confirmation.SetCallback((confirmed) => {
			// Confirming the skip only requests a new board, and nothing is collected from the
			// current one.
			if (confirmed) {
				RequestNewBoard();
			}
		});
	}

	bool IsChartExpired(Game.SpinnerBoardProgress spinnerBoardProgress) {
		// The && binds tighter than ?:, so a null progress or an invalid expiry yields false and
		// only a valid expiry is compared with server time.
		return spinnerBoardProgress != null && spinnerBoardProgress.getBoardExpiry().isValid() ? Game.GameServerState.Instance.getTime().isAfter(spinnerBoardProgress.getBoardExpiry()) : false;
	}

	bool IsChartComplete(Game.SpinnerBoardProgress spinnerBoardProgress) {
		// A position of boardLength minus one or more counts as complete, so a board of length 12
		// is complete at position 11.
		return spinnerBoardProgress.getPosition() >= spinnerBoardProgress.getStaticData().boardLength - 1;
	}

	void AdvanceSpaces(int numSpaces) {
		zodiacStarChart.TraversalStepForward(numSpaces);
	}

	void contextbar_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args) {
		// The roll and home buttons are matched by reference, while the info and next-chart
		// buttons are matched by their GameObject name.
		if(args.button == rollDiceButton) {
			zodiacMenu.RollDice();
		} else if(args.button == goHomeButton) {
			GoHome();
		} else if(args.button.name == "ContextButton_Zodiac_Info") {
			GameObject infoMenu = UIManager.Instance.PushMenu("menu_info_starcharts", UIManager.Instance.frontPopupRoot);
			StarChartInfoMenuScript menuScript = infoMenu.GetComponent<StarChartInfoMenuScript>();
			menuScript.Init();
		} else if(args.button.name == "ContextButton_Zodiac_NextChart") {
			DisplayBoardBuyout();
		}
	}

	void zodiacStarChart_StarChartComplete () {
	}

	void zodiacStarChart_StarChartRewardCollect (int boardId, int slotId) {
		CollectBoardReward(boardId, slotId);
	}

	/// <summary>
	/// The reward shown is always taken from the chart's final step, whatever slotId is passed, and
	/// slotId only goes into the collect command. The fade runs GoToZodiacIsland(false) as its load
	/// step, and the prize spawns on the new island's grid once the fade completes.
	/// </summary>
	void CollectBoardReward(int boardId, int slotId, bool buyMissing = false, System.Action successCb = null) {
		Game.InventoryEntity reward = zodiacStarChart.RewardForStep(zodiacStarChart.BoardLength() - 1);
		// The reward counts as a monster only when its static data casts to MonsterStatic, and
		// this choice sets both the spawned entity and the fade colour.
		bool rewardIsMonster = reward != null && reward.getStaticData() as Game.MonsterStatic != null;

		FadeTransition transition = new FadeTransition();
		transition.OnTransitionStarted = () => {
			UIManager.Instance.hud.contextbar_.Hide();
			GameStateManager.Instance.SetInputEnabled(false);

			TransitionKit.instance.transitionKitCamera.clearFlags = CameraClearFlags.Nothing;
		};
		transition.OnTransitionComplete = () => {
			GameStateManager.Instance.SetInputEnabled(true);

			CameraScroller camScroller = (CameraScroller)Camera.main.GetComponent<CameraScroller>();
			Grid grid = camScroller.grid;
			if (grid != null && grid.chunks != null && grid.chunks.Length > 0) {
				// Spawns the monster reward's static data, or tempCreateMonster for non-monster
				// rewards, in chunk 1 at grid cell (5, 5), and hands the entity to the placement
				// callback.
				UIManager.Instance.StartCoroutine(grid.CreateEntityAtAsync(rewardIsMonster ? reward.getStaticData() : tempCreateMonster, grid.chunks[1], /*x*/5, /*y*/5, true, true, (x) => {
					// The delegate is declared before it is assigned so that the lambda can
					// unsubscribe itself, which makes it handle exactly one placement submission.
					Grid.ObjectPlacementSubmissionDelegate placementDelegate = null;
					placementDelegate = new Grid.ObjectPlacementSubmissionDelegate((args) => {
						grid.ObjectPlacementSubmission -= placementDelegate;

						if (args.Confirmed) {
							Game.Shared.Command.ServerCommand command = null;
							// The collect command records the island, chunk, cell and flip that
							// the player actually chose.
							Game.Shared.Command.GameBonusCollect collect = Game.GameServerState.Instance.bonusCollect(boardId, slotId, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), args.Chunk.chunkId, args.GridX, args.GridY, args.Flipped);
							Game.GameServerState.Instance.applyOffer(collect, Game.GameServerState.Instance.findBestOffer(collect, preferTokens: false));

							// With buyMissing set, the collect is wrapped in a diamondBuyMissing
							// command, and that wrapper is what gets validated and executed.
							if (buyMissing) {
								command = Game.GameServerState.Instance.diamondBuyMissing(collect);
								Game.GameServerState.Instance.applyOffer(command, Game.GameServerState.Instance.findBestOffer(command, preferTokens: false));
							} else {
								command = collect;
							}

							Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(command);
							if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.NO_ERROR) {
								// The cost is read before execution so the HUD can show the
								// removed items afterwards.
								var itemsInCommand = Game.GameServerState.Instance.commandCost(command);								
									
								Game.GameServerState.Instance.commandExecute(command);

								if (itemsInCommand != null) {
									UIManager.Instance.hud.ItemRemoved(itemsInCommand);
								}

								var worldEntities = Game.GameServerState.Instance.findAssociatedEntities(command);
								// With exactly one associated entity, that entity is attached to
								// the placed object on the grid, and any other count falls back to
								// a full grid sync.
								if(worldEntities == null || worldEntities.Count != 1) {
									GameStateManager.Instance.SyncGrid();
								} else {
									grid.SelectedEntity.InstanceItem = worldEntities[0];
									grid.PlaceGameEntity();
									
									// Only a monster placement refreshes favourites, and successCb
									// plus the end-of-board request run only after that refresh
									// validates and executes.
									if (args.EntityStatic.getType() == Game.Shared.EntityType.MONSTER) {
										Game.Shared.Command.GameEntityRefreshFavorite refreshFavCommand = Game.GameServerState.Instance.refreshFavorites(0);
										Game.Shared.Offer refreshFavOffer = Game.GameServerState.Instance.findBestOffer(refreshFavCommand, preferTokens: false);
										Game.GameServerState.Instance.applyOffer(refreshFavCommand, refreshFavOffer);

										Game.Shared.Command.ServerCommand.ValidationCode favValCode = Game.GameServerState.Instance.commandValidate(refreshFavCommand);
										if (favValCode == Game.Shared.Command.ServerCommand.ValidationCode.NO_ERROR) {
											Game.GameServerState.Instance.commandExecute(refreshFavCommand);
											
											if(successCb != null) {
												successCb();
											}
											
											if (zodiacStarChart.ReachedEnd) {
												RequestNewBoard();
											}
										}
									}
								}
							}
						} else {
							// A cancelled placement discards the spawned entity and sends no
							// command.
							grid.CancelPlaceGameEntity();
						}
					});

					// The entity is selected and set moving before the handler subscribes, so the
					// next submission refers to it. The camera then focuses on it and the context
					// bar is enabled.
					grid.SelectedEntity = x;
					x.StartMoving();
					grid.ObjectPlacementSubmission += placementDelegate;

					x.Show();
					camScroller.FocusOn(x, Vector2.zero, 1.0f, 1.0f);

					UIManager.Instance.hud.contextbar_.Enable();
				}));
			}			
		};
		// A monster reward fades through white to match the reveal, and other rewards use the
		// inspector colour.
		transition.fadeToColor = rewardIsMonster ? Color.white : transitionFadeColor;
		transition.loadCoroutine = GoToZodiacIsland(false);

		if (rewardIsMonster) {
			// Monster rewards play the reveal first, and MonsterRevealCo starts this same
			// transition.
			StartCoroutine(MonsterRevealCo(transition));
		} else {
			TransitionKit.instance.transitionWithDelegate(transition);
		}
	}

	/// <summary>
	/// Plays the completion sound, hides the context bar, blocks input and shows both reveal
	/// animations. After one second it starts the fade to the zodiac island.
	/// </summary>
	IEnumerator MonsterRevealCo(FadeTransition transition) {
		AudioManager.PlaySound(zodiacStarChart.chartCompleteSfx, AudioManager.SoundContext.ANY);
		UIManager.Instance.hud.contextbar_.Hide();
		GameStateManager.Instance.SetInputEnabled(false);
		
		revealAnimation.gameObject.SetActive(true);
		zodiacMenu.revealAnimation.gameObject.SetActive(true);
		yield return new WaitForSeconds(1);
		TransitionKit.instance.transitionWithDelegate(transition);
	}

	/// <summary>
	/// A board update redisplays the active chart through the same restartable coroutine.
	/// </summary>
	void StarChartBoardUpdated() {
		DisplayActiveChart();
	}

	void OnPlayerStateSynced() {
		DisplayActiveChart();
	}

	/// <summary>
	/// Each singleton is null-checked before its handler is removed, and the star-chart menu is
	/// popped so that it does not outlive this object.
	/// </summary>
	void OnDestroy () {
		if (UIManager.Instance != null) {
			UIManager.Instance.hud.contextbar_.ContextButtonClicked -= contextbar_ContextButtonClicked;
				
			if (zodiacMenu != null && zodiacMenu.gameObject != null) {
				UIManager.Instance.PopSpecificMenu(zodiacMenu.gameObject);
			}
		}
		if (zodiacStarChart != null) {
			zodiacStarChart.StarChartComplete -= zodiacStarChart_StarChartComplete;
			zodiacStarChart.StarChartRewardCollect -= zodiacStarChart_StarChartRewardCollect;
		}
		if (Game.GameServerState.Instance != null) {
			Game.GameServerState.Instance.StarChartBoardUpdated -= StarChartBoardUpdated;
		}
		if (GameStateManager.Instance != null) {
			GameStateManager.Instance.PlayerStateSynced -= OnPlayerStateSynced;
		}
	}
}
