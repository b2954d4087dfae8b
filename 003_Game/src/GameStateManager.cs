/*
 * Lazily created singleton that swaps the active scene between a player island and the zodiac
 * charts, and pushes server state into the grid and HUD. LoadIsland starts LoadIslandCo on the UI
 * manager, which unloads the previous island and camera, loads and instantiates the island prefab,
 * and records it as the current island. It then attaches two one-shot AllEntitiesLoaded handlers,
 * reruns Init and SyncGrid, and waits for grid entities before launching the tutorial or enabling
 * the context bar. The grid field set by Init is shared by the sync methods and the one-shot
 * handlers, so Init has to run after the island prefab exists.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityCommon;
using UnityCommon.Midi;
using UnityCommon.Singleton;
using Game;
using Game.Shared;
using DLC;
using Prime31.TransitionKit;
using System.Linq;

#pragma warning disable 0067

/// <summary>
/// Handles in-game scenes, player-island instantiation
/// </summary>
public class GameStateManager
{
	public delegate void IslandLoadCompleteDelegate();
	public event IslandLoadCompleteDelegate IslandLoadComplete;

	public delegate void PlayerStateSyncedDelegate();
	public event PlayerStateSyncedDelegate PlayerStateSynced;

	public GameObject activeSceneRoot;

	/// <summary>
	/// Created on first access. After Destroy, the next access builds a fresh instance with no grid
	/// or owner until Init is called.
	/// </summary>
	public static GameStateManager Instance
	{
		get
		{
			if (inst == null)
			{
				inst = new GameStateManager();
			}

			return inst;
		}
	}

	public static bool Exists
	{
		get
		{
			return inst != null;
		}
	}

	public static void Destroy()
	{
		inst = null;
	}

	private static GameStateManager inst = null;

	//stuff set in init

	private Grid grid;
	private MonoBehaviour owner; //reference to the game object giving us our coroutines
	GameObject currentIslandInstance = null;
	GameObject islandCamera = null;
	IslandDataContainer currentIsland_ = null;

	#region Initialization

	public void Init(MonoBehaviour owner)
	{
		this.grid = UnityEngine.Object.FindObjectOfType(typeof(Grid)) as Grid;
		this.owner = owner;
	}

	/// <summary>
	/// Each assignment, including the null set when the zodiac charts load, clears cached crafting
	/// progress if the server state exists.
	/// </summary>
	IslandDataContainer currentIsland
	{
		get
		{
			return currentIsland_;
		}
		set
		{
			currentIsland_ = value;
			if(GameServerState.InstanceExists)
			{
				GameServerState.Instance.clearCachedCraftingProgress();
			}
		}
	}

	#endregion

	public void Update()
	{
		
	}

	/// <summary>
	/// Grid first, then HUD values without an XP tween, then the tutorial, and only then the
	/// PlayerStateSynced subscribers.
	/// </summary>
	public void SyncPlayerState()
	{
		SyncGrid();
		SyncUI(false);	
		SyncTutorial();

		if(PlayerStateSynced != null)
		{
			PlayerStateSynced();
		}
	}

	public void SyncGrid()
	{
		if (this.grid != null)
		{
			this.grid.SyncGridToData();
		}
		SyncNonGridObjects();
	}

	public void SyncNonGridObjects()
	{

	}


	/// <summary>
	/// Uses the given player, or the active player when none is passed. XP tweens only when tweenXp
	/// is true and the player is not visiting; for example SyncUI(true) while visiting sets XP
	/// immediately.
	/// </summary>
	public void SyncUI(bool tweenXp = true, Game.PlayerState player = null)
	{
		Game.PlayerState state = (player != null) ? player : GameServerState.Instance.getActivePlayer();
		if (UIManager.Instance != null && UIManager.Instance.hud != null)
		{
			HUDScript hud = UIManager.Instance.hud.GetComponent<HUDScript>();
			Game.Inventory inv = state.getInventory();
			hud.SetCoins(inv.count(GameServerStateBase.CoinsID()));
			hud.SetDiamonds(inv.count(GameServerStateBase.DiamondsID()));
			if(!GameServerState.Instance.isVisiting() && tweenXp == true)
			{
				hud.TweenXp();
			}
			else
			{
				hud.SetXpImmediate();
			}
		}
	}

	public void SyncTutorial()
	{
		if(UIManager.Instance != null && UIManager.Instance.hud != null && !GameServerState.Instance.isVisiting())
		{
			UIManager.Instance.hud.LaunchTutorial();	
		}	
	}

	public IEnumerator LoadBase()
	{
		UnLoad();

		Debug.Log("Loading HUD Prefab");
		yield return GlobalLookupManager.Instance.StartCoroutine(UIManager.Instance.LoadHUD());

		SyncUI(false);

		SOLVEDEXSocial.showIAPWarning();

		AchievementManager.Init();
	}


	public void LoadIsland(int islandId, bool showContextAfter = true)
	{
		// An islandId of 0 is replaced by the core island's database ID before loading.
		UIManager.Instance.StartCoroutine(LoadIslandCo(islandId==0?GameServerState.coreIsland().getDatabaseID():islandId, showContextAfter, IslandLoadCompleteCallback));
	}

	/// <summary>
	/// Visiting hides HUD parts and reuses an open visiting menu instead of pushing a second one.
	/// On the player's own island it restores the HUD and pops that menu if present.
	/// </summary>
	private void IslandLoadCompleteCallback( )
	{
		if(GameServerState.Instance.isVisiting())
		{
			UIManager.Instance.hud.SetHUDComponentsEnabled(false, UIManager.Instance.hud.friendHUDTogglable);
			VisitingIslandMenuScript r = UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>();
			if(r == null)
			{
				r = UIManager.Instance.PushMenu("menu_friend_visiting").GetComponent<VisitingIslandMenuScript>();
			}
			r.Init();
		}
		else
		{
			UIManager.Instance.hud.SetHUDComponentsEnabled(true, UIManager.Instance.hud.friendHUDTogglable);
			VisitingIslandMenuScript r = UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>();
			if(r != null)
			{
				UIManager.Instance.PopSpecificMenu(r.gameObject);
			}			
		}
	}

	public IEnumerator LoadIslandCo(int islandId, bool showContextAfter, Action cb = null)
	{
		UIManager.Instance.hud.contextbar_.Disable();

		CameraScroller.SaveCameraSettings();

		UnLoad();

		islandCamera = GameObject.Instantiate(GameServerState.Instance.getStaticData().getPlayerStaticState().DefaultIslandCamera) as GameObject;

		yield return new WaitForSeconds(0.25f); // for some reason without this the camera position does not get reset

		//load prefab stuff
		Debug.Log("GameStateManager.LoadAll");

		Debug.Log("   loading island prefab: id=" + islandId);

		IslandDataContainer islanddata = GameServerState.Instance.getStaticData().islandContainer(islandId);

		GameObject islandinstance = null;

		WaitForObjLoadRequest<GameObject> request = new WaitForObjLoadRequest<GameObject>(islanddata.IslandLevelPrefab);
		yield return request;
		GameServerState.debugPrintCommand(GlobalLookupManager.Instance.ToString());

		islandinstance = GameObject.Instantiate(request.Result) as GameObject;
		activeSceneRoot = islandinstance;
		currentIslandInstance = islandinstance;
		currentIsland = islanddata;
		// This local grid gets the handlers below. The grid field is refreshed by the Init call
		// further down, and the one-shot handlers unsubscribe through that field.
		Grid grid = GameObject.FindObjectOfType<Grid>();
		GameObject.FindObjectOfType<CameraScroller>().grid = grid;

		UnityCommon.Midi.MidiManager.Instance.Load(islanddata.MidiDataFile, -0.1f, false);
		UnityCommon.Midi.MidiManager.Instance.SetVolumeScale(100f);

		// Both handlers remove themselves the first time they fire, so each load attaches a fresh
		// pair.
		grid.AllEntitiesLoaded += IslandLoad_AllEntitiesLoaded;
		grid.AllEntitiesLoaded += TriggerIslandLoadComplete;
		Init(owner);
		SyncGrid();

		if(cb != null)
		{
			cb();
		}
		else
		{
			IslandLoadCompleteCallback();
		}

		// Polls once per frame until the grid reports its entities loaded. Then the core island,
		// when not visiting, gets the tutorial; any other case enables the context bar only if
		// showContextAfter is set.
		while (!grid.GridEntitiesLoaded)
		{
			yield return null;
		}

		if(islandId == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId() && !GameServerState.Instance.isVisiting())
		{
			UIManager.Instance.hud.LaunchTutorial();
		}
		else
		{
			if(showContextAfter)
			{
				UIManager.Instance.hud.contextbar_.Enable();
			}
		}
	}

	/// <summary>
	/// MIDI playback starts only once the grid has no asynchronous loads pending.
	/// </summary>
	IEnumerator delayedMidiStart()
	{
		while (Grid.HasAsyncLoads)
		{
			yield return null;
		}

		MidiManager.Instance.Play();
	}

	void IslandLoad_AllEntitiesLoaded()
	{
		grid.AllEntitiesLoaded -= IslandLoad_AllEntitiesLoaded;
		
		grid.StartCoroutine(delayedMidiStart());
	}

	void TriggerIslandLoadComplete()
	{
		grid.AllEntitiesLoaded -= TriggerIslandLoadComplete;
		if(IslandLoadComplete != null)
		{
			IslandLoadComplete();
		}
	}

	/// <summary>
	/// Clears HUD attachments and UI entities on every call. The island and MIDI are unloaded only
	/// when an island exists. Both references are nulled, so a second call skips the destroys.
	/// </summary>
	public void UnLoad()
	{
		if (UIManager.Instance.hud != null)
		{
			UIManager.Instance.hud.ClearAttachedEntities();
		}
		
		UIEntityManager.Instance.Clear();

		if(currentIslandInstance)
		{
			GameObject.Destroy(currentIslandInstance);
			currentIslandInstance = null;
			MidiManager.Instance.Unload();
		}

		if(islandCamera)
		{
			GameObject.Destroy(islandCamera);
			islandCamera = null;
		}
	}

	public IslandDataContainer GetCurrentIsland()
	{
		return currentIsland;
	}

	public int GetCurrentIslandId()
	{
		// Returns -1 when no island is set, such as after the zodiac charts load.
		return (currentIsland == null)?-1:currentIsland.getDatabaseID();
	}

	public void SetInputEnabled(bool enabled)
	{
		// hack to prevent screen scrolling
		if(Camera.main != null)
		{
			CameraScroller cs = Camera.main.GetComponent<CameraScroller>();
			if(cs != null)
			{
				cs.enabled = enabled;
			}
		}

		// Looks the grid up again rather than using the field, so it reaches whichever grid the
		// current scene holds.
		Grid grid = GameObject.FindObjectOfType<Grid>();
		if(grid != null)
		{
			grid.GridTouchable = enabled;
		}

		// hack to prevent UI camera coroutine from enabling
		// input prior to transition from zodiac -> regular grid
		if(UICamera.mainCamera != null)
		{
			UICamera cam = UICamera.mainCamera.GetComponent<UICamera>();
			cam.useMouse = enabled;
			cam.useTouch = enabled;
		}
	}

	public void LoadZodiacCharts()
	{
		// Input stays off for the whole fade. The transition camera sits just above the main
		// camera's depth, with the same culling mask and no clearing, so it draws over the current
		// view.
		FadeTransition fade = new FadeTransition()
		{
			OnTransitionStarted = () =>
			{
				Instance.SetInputEnabled(false);
				TransitionKit.instance.transitionKitCamera.depth = Camera.main.depth + 0.1f;
				TransitionKit.instance.transitionKitCamera.cullingMask = Camera.main.cullingMask;
				TransitionKit.instance.transitionKitCamera.clearFlags = CameraClearFlags.Nothing;
			},
			OnTransitionComplete = () =>
			{
				Instance.SetInputEnabled(true);
			}
		};
		fade.fadeToColor = new Color(28f/255f, 3f/255f, 42f/255f);
		fade.loadCoroutine = LoadZodiacChartsCo();
		TransitionKit.instance.transitionWithDelegate(fade);
	}

	public IEnumerator LoadZodiacChartsCo()
	{
		UIManager.Instance.hud.contextbar_.Disable();

		Debug.Log("Loading: Zodiac Charts");

		// The return target is taken before the current island is cleared: the loaded island's
		// info, or the core island if none is loaded.
		IslandStatic returnTo = (GetCurrentIsland() != null)?GetCurrentIsland().IslandInfo:GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
		currentIsland = null;

		// unload
		UnLoad();

		WaitForObjLoadRequest<GameObject> request = new WaitForObjLoadRequest<GameObject>(UIManager.Instance.zodiacChartsPrefab);
		yield return request;

		// instantiate
		activeSceneRoot = GameObject.Instantiate(request.Result) as GameObject;
		// The charts scene receives the return island so it can navigate back after closing.
		activeSceneRoot.GetComponent<ZodiacMiniGame>().returnTo = returnTo;
	}
}
