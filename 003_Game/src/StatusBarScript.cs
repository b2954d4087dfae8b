/*
 * Drives the startup loading screen: it initializes the content system, runs login, and once login
 * succeeds it brings up the game server state, downloads content, loads localization and game
 * data, and hands off to either the island or the zodiac charts through a screen transition.
 * Control passes from Start to InitializeGame, then through the login plugin callbacks to
 * startServer and PerformLoadPlayerState. Once startServer sets runningCoroutine, LateUpdate pumps
 * GameServerState.update every frame, and the server-side wait loops depend on that. Progress
 * reaches the status label and a metric event through DoStatusUpdate, which deduplicates repeated
 * texts and statuses.
 */
using UnityEngine;
using System;
using System.Collections;

using Game;

public class GameStartLoadScreen : MonoBehaviour
{
    /// <summary>
    /// Shows up as an inspector button that sends a fixed set of test CSR fields, with the current
    /// UTC time added to two of them so each submission is distinct.
    /// </summary>
    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    private void sendCSR()
    {
        GameServerState.SendCSRData("Tester " + DateTime.UtcNow, "Testing", "Tester", "1", "Editor", "Editor", "tester@studio.example", 
            "Testing " + DateTime.UtcNow, "Testing", "Editor", "Editor", "Windows");
    }

    /// <summary>
    /// Path to a JSON file that holds an array of command queues, which startUserBatchesAsync
    /// replays.
    /// </summary>
    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    [Sirenix.OdinInspector.FilePath]
    public string UserBatchLocation;

    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    private void startUserBatches() {
        StartCoroutine(startUserBatchesAsync());
    }

    /// <summary>
    /// Localization sources that are fetched through the content system after the content update,
    /// then loaded together under the "start" key.
    /// </summary>
    public System.Collections.Generic.List<QUANEROSourceBaseRef> dlcTextSources;

    /// <summary>
    /// Replays the queues one at a time: each array element becomes a ServerCommandQueue and
    /// overrides the server's queue. The loop then yields frames until the override is no longer
    /// busy and waits one more second before the next queue. A single WaitForSeconds instance is
    /// reused for every pause.
    /// </summary>
    private System.Collections.IEnumerator startUserBatchesAsync() {
        string allQueuesStr = System.IO.File.ReadAllText(UserBatchLocation);
        javax.json.JsonArray allQueues = javax.json.JsonReader.createReader(allQueuesStr).readArray();

        WaitForSeconds oneSecond = new WaitForSeconds(1);
        for (int i = 0; i < allQueues.size(); i++) {
            ServerCommandQueue queue = new ServerCommandQueue(allQueues.getJsonObject(i));
            Game.GameServerState.Instance.overrideCommandQueue(queue);
            while (Game.GameServerState.Instance.overrideCommandQueueBusy()) {
                yield return null;
            }

            yield return oneSecond;
        }
    }

    /// <summary>
    /// Handle of the InitializeGame coroutine, kept so that a content error can stop it.
    /// </summary>
    private Coroutine initilizationCoroutine;
    /// <summary>
    /// Once true, LateUpdate calls GameServerState.update each frame. startServer sets it and a
    /// content error clears it.
    /// </summary>
    private bool runningCoroutine = false;

    public static event System.Action onGameStartLoadComplete;
    public static event System.Action onIslandLoadComplete;

    private Coroutine loadContentCoroutine;

    public AllDataRef allDataRef;

    /// <summary>
    /// Handles a content-system error by marking the static error flag, stopping initialization and
    /// the server pump, and then reloading the "MainGame" scene.
    /// </summary>
    void OnDLCError(DLC.GlobalLookupManager.DLCError error, string description) {
        IsError = true;

        Debug.LogErrorFormat("DLC Error - Cancel all main coroutinese: {0} - {1}", error, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        if (initilizationCoroutine != null) {
            StopCoroutine(initilizationCoroutine);
        }
        
        if(runningCoroutine) {
            runningCoroutine = false;
        }

        // IsError is static, so it survives the reload: when Start runs again it shows
        // LOADING_DLC_ERROR and does not start InitializeGame.
        StartCoroutine(Reset());
    }

    /// <summary>
    /// Waits one frame so the scene load begins only after the error handler has returned.
    /// </summary>
    System.Collections.IEnumerator Reset() {
        yield return null;

        yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainGame");
    }

    private void Start()
    {
        // Touches the cleanup singleton so that it exists before loading starts.
        UnityCommon.Singleton.SingletonBehaviour<ResourceCleanup>.Instance.touch();
        
        // gameStartTime is the base for the timing metrics; startServer resets it after each
        // metric, so each one measures only its own step.
        gameStartTime = SystemTime.GetTimeInMs();
        CSRLogMonitor.Initialize();

        UnityCommon.Singleton.SingletonBehaviour<ReliableLoginInfo>.Instance.loginUpdate += ReliableLoginInfo_loginUpdate;  

        registerAuthChange();

        DLC.GlobalLookupManager.OnStatusUpdate += DoStatusUpdate;
        UnityCommon.Singleton.SingletonBehaviour<DLC.GlobalLookupManager>.Instance.OnError += OnDLCError;

        if (IsError) {
            DoStatusUpdate("LOADING_DLC_ERROR");
        } else {
            DoStatusUpdate("LOADING_PREPARING");
            initilizationCoroutine = StartCoroutine(InitializeGame());
        }
        
        lastVolume = AudioListener.volume;
        
        // Records the initial volume; LateUpdate then reports only changes from lastVolume.
        GameServerState.SendMetricEvent("audio_settings", new string[]{"volume", AudioListener.volume.ToString()});
    }

    float lastVolume;

    long gameStartTime;
    bool serverStateReady;
    bool authCallbackFinished;

    /// <summary>
    /// Ignores incomplete login updates (any empty id or name, or a level of 0 or below). Otherwise
    /// it waits for the server state before requesting mediation data.
    /// </summary>
    void ReliableLoginInfo_loginUpdate(string userGameId, string displayName, int level) {
        if (string.IsNullOrEmpty(userGameId) || string.IsNullOrEmpty(displayName) || level <= 0) {
            return;
        }

        StartCoroutine(WaitMediationPlayer(userGameId));
    }

    /// <summary>
    /// A mismatch between the login id and the active player is only logged, and the mediation
    /// request still goes out for the active player.
    /// </summary>
    System.Collections.IEnumerator WaitMediationPlayer(string userGameId) {
        while (GameServerState.Instance.ready() == false) {
            yield return null;
        }

        if (!userGameId.Equals(GameServerState.Instance.getActivePlayer().getUserGameId())) {
            Debug.LogErrorFormat("UserGameId for ReliableLogin doesn't match player: {0} | {1}", userGameId, GameServerState.Instance.getActivePlayer().getUserGameId());
        }

        AdDataRequester.requestMediationData(GameServerState.Instance.getActivePlayer());
    }
    
	void registerAuthChange() {
	}

	void unregisterAuthChange() {
	}
    
    /// <summary>
    /// Detaches the handlers that Start and InitializeGame registered on longer-lived objects.
    /// </summary>
    void OnDestroy()
    {
        UnityCommon.VFS.OnLowSpace -= VFS_OnLowSpace;

        UnityCommon.Singleton.SingletonBehaviour<ReliableLoginInfo>.Instance.loginUpdate -= ReliableLoginInfo_loginUpdate;
        
        unregisterAuthChange();
        
        DLC.GlobalLookupManager.OnStatusUpdate -= DoStatusUpdate;
    }

    /// <summary>
    /// Runs after a successful login. It resets the game state manager, wakes the server state, and
    /// then waits in sequence for content availability, the content update, localization, the
    /// loading tip, data load, server readiness and the closing of the account-info menu, before it
    /// loads player state.
    /// </summary>
    public System.Collections.IEnumerator startServer() {
        GameStateManager.Destroy();

        GameServerState.SendMetricEvent("time_before_startserver", new[]{"time", (SystemTime.GetTimeInMs() - gameStartTime).ToString()});
        gameStartTime = SystemTime.GetTimeInMs();

        DoStatusUpdate("LOADING_INITIALIZE_SERVER_STATE");
        GameServerState.Instance.awake();

        DoStatusUpdate("LOADING_INITIALIZE_GAME_STATE_MANAGER");
        GameStateManager.Instance.Init(this);

        // From here on, OnApplicationPause forwards pauses to the server state.
        serverStateReady = true;
        
        DoStatusUpdate("LOADING_INITIALIZE_RUN_SERVER");

        // Server status messages are shown only while waiting for content availability and are
        // detached right after it.
        GameServerState.OnStatusUpdate += DoStatusUpdate;

        // Turns on the per-frame GameServerState.update in LateUpdate, which is what lets
        // getDLCAvailability and ready() change while the loops below wait.
        runningCoroutine = true;
        
        while (GameServerState.Instance.getDLCAvailability() == null) {
            yield return null;
        }

        GameServerState.SendMetricEvent("time_dlcready", new[]{"time", (SystemTime.GetTimeInMs() - gameStartTime).ToString()});
        gameStartTime = SystemTime.GetTimeInMs();
        
        GameServerState.OnStatusUpdate -= DoStatusUpdate;

        DoStatusUpdate("LOADING_COMMON_RESOURCES");
        // Passes the version and address from the availability result to the content update and
        // waits for it to finish.
        yield return StartCoroutine(UnityCommon.Singleton.SingletonBehaviour<DLC.GlobalLookupManager>.Instance.UpdateDLC(GameServerState.Instance.getDLCAvailability().versionId, GameServerState.Instance.getDLCAvailability().dlcAddress, true));

        GameServerState.SendMetricEvent("time_update_dlc", new[]{"time", (SystemTime.GetTimeInMs() - gameStartTime).ToString()});
        gameStartTime = SystemTime.GetTimeInMs();

        if (dlcTextSources != null) {
            System.Collections.Generic.List<Localization.Sources.QUANEROSourceBase> sources = new System.Collections.Generic.List<Localization.Sources.QUANEROSourceBase>();

            // Sources load one after another, each yielding until its request completes, so the
            // list keeps the same order as dlcTextSources.
            foreach (var quanero in dlcTextSources) {
                var request = new DLC.WaitForObjLoadRequest<Localization.Sources.QUANEROSourceBase>(quanero);

                yield return request;

                sources.Add(request.Result);
            }

            Localization.QUANEROLocalizationGlobal.Manager.Load("start", sources, false);
        }

        yield return StartCoroutine(LoadGameUI.GetComponent<LoadingScreen>().LoadTip());

        yield return StartCoroutine(AllData.PerformLoad(this, allDataRef));

        GameServerState.SendMetricEvent("time_data_load", new[]{"time", (SystemTime.GetTimeInMs() - gameStartTime).ToString()});
        gameStartTime = SystemTime.GetTimeInMs();

        while (!GameServerState.Instance.ready()) {
            yield return null;
        }

        GameServerState.SendMetricEvent("time_gameserverstate_ready", new[]{"time", (SystemTime.GetTimeInMs() - gameStartTime).ToString()});
        gameStartTime = SystemTime.GetTimeInMs();

        // Holds loading while the account-info login menu is the top menu, so player state isn't
        // loaded beneath it.
        while (UIManager.Instance.TopMenu() != null && UIManager.Instance.TopMenu().name.Contains("menu_login_account_info")) {
            yield return null;
        }

        yield return StartCoroutine(PerformLoadPlayerState(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId()));

        // A one-shot subscription, because the handler removes itself after it fires.
        GameStateManager.Instance.IslandLoadComplete += GameStateManager_IslandLoadComplete;
        LoadGameUI.GetComponent<LoadingScreen>().accountInfoButton.enabled = false;

        UIManager.Instance.PopAll();
        
        GameServerState.SendMetricEvent("game_loaded");
        GameServerState.SendMetricEvent("time_game_loaded", new[]{"time", (SystemTime.GetTimeInMs() - gameStartTime).ToString()});

        if (null != onGameStartLoadComplete) {
            onGameStartLoadComplete();
        }
    }

    public GameObject LoadGameUI;
    public GameObject LoadStatusObject;
    public UILabel LoadGameUIStatusLabel;
    public GameObject LoginButton;

    /// <summary>
    /// Called when the login error notification is closed. It detaches, closes the notification,
    /// hides the status display and brings the login button back so the user can try again.
    /// </summary>
    void errorDismissed(NotificationScript sender) {
        sender.NotificationDismissed -= errorDismissed;
        sender.Pop();

        if (LoadStatusObject != null) {
            LoadStatusObject.SetActive(false);
        }

        if (LoginButton != null) {
            LoginButton.SetActive(true); // Re-enable login button
        }
    }

    /// <summary>
    /// Shows errorMessage in a login notification over the front popup root and clears the status
    /// label text.
    /// </summary>
    public void showError(string errorMessage) {
        GameObject notification = UIManager.Instance.PushMenu("menu_login_notification", UIManager.Instance.frontPopupRoot);
        NotificationScript notificationScript = notification.GetComponent<NotificationScript>();
        notificationScript.Init(errorMessage);
        notificationScript.NotificationDismissed += errorDismissed;

        DoStatusUpdate(string.Empty);
    }

    System.Collections.IEnumerator InitializeGame() {
        // Reserve vfs space to maintain working space for the game if we aren't getting the low space notification from the OS.
        UnityCommon.VFS.ReservedSpaceMB = 10;

        // Removing the handler before adding it keeps a single subscription even if this runs more
        // than once.
        UnityCommon.VFS.OnLowSpace -= VFS_OnLowSpace;
        UnityCommon.VFS.OnLowSpace += VFS_OnLowSpace;
        
		// The metrics name is the base name in the "live" environment; any other environment is
		// appended after an underscore.
		if (string.Compare(GameServerState.GameEnvironment, "live") == 0) {
			metrics.UnityMetricsManager.Init("msm2");
		} else {
			metrics.UnityMetricsManager.Init("msm2_" + GameServerState.GameEnvironment);
		}
        
        yield return StartCoroutine(UnityCommon.Singleton.SingletonBehaviour<DLC.GlobalLookupManager>.Instance.Startup());

        // Waits for the auth plugin to exist, because pushLoginCallbacks dereferences Plugin.
        while (UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin == null) {
            yield return null;
        }
        
        pushLoginCallbacks();
        
        // if user hasn't logged in take them to login screen
        // we send them here because the data sources are
        // dependent on the user being logged in
        if (!UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.hasSaveData()) {
            // No save data: a full interactive login starts, and the status is shown while the
            // button is hidden.
            if (LoadStatusObject != null) {
                LoadStatusObject.SetActive(true);
            }

            if (LoginButton != null) {
                LoginButton.SetActive(false); // Disable login button till we determine what to do next.
            }

            DoStatusUpdate("AUTH_OPENING");
            UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.login();
        } else if(!UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.isLoggedOut()) {
            // user didn't log out of the plugin so just log in like usual
            if (LoadStatusObject != null) {
                LoadStatusObject.SetActive(true);
            }

            if (LoginButton != null) {
                LoginButton.SetActive(false); // Disable login button till we determine what to do next.
            }

            DoStatusUpdate("AUTH_OPENING");
            UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.silentLogin();
        } else {
            // user logged out display login UI
            if (LoadStatusObject != null) {
                LoadStatusObject.SetActive(false);
            }

            if (LoginButton != null) {
                LoginButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Starts an interactive login from the login button. Callbacks are attached again first,
    /// because each login outcome removes them.
    /// </summary>
    public void login() {
        pushLoginCallbacks();
        
        if (LoadStatusObject != null) {
            LoadStatusObject.SetActive(true);
        }

        if (LoginButton != null) {
            LoginButton.SetActive(false);
        }

        DoStatusUpdate("AUTH_OPENING");
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.login();
    }

    /// <summary>
    /// Removes each handler before adding it, so repeated calls from InitializeGame and login leave
    /// exactly one subscription per event.
    /// </summary>
    void pushLoginCallbacks() {
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginSuccess -= OnLoginSuccess;
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginCancelled -= OnLoginCancelled;
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginError -= OnLoginError;
        
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginSuccess += OnLoginSuccess;
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginCancelled += OnLoginCancelled;
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginError += OnLoginError;
    }

    /// <summary>
    /// Called by every login outcome so each attempt delivers at most one result to this object.
    /// </summary>
    void popLoginCallbacks () {
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginSuccess -= OnLoginSuccess;
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginCancelled -= OnLoginCancelled;
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.Plugin.OnLoginError -= OnLoginError;
    }

    /// <summary>
    /// A successful login is the only path shown here that starts startServer.
    /// </summary>
    public void OnLoginSuccess(AuthClientLoginData loginData) {
        popLoginCallbacks();
        
        StartCoroutine(startServer());
    }

    public void OnLoginCancelled() {
        popLoginCallbacks();

        if (LoadStatusObject != null) {
            LoadStatusObject.SetActive(false);
        }

        if (LoginButton != null) {
            LoginButton.SetActive(true); // Re-enable login button
        }
    }

    public void OnLoginError(AuthClientPlugin.AuthClientError errorCode, string errorMessage) {
        popLoginCallbacks();

        showError(errorCode.ToString());
    }

    /// <summary>
    /// Static, so it keeps its value across the scene reload in Reset. Start checks it to skip
    /// initialization.
    /// </summary>
    static bool IsError = false;

    private void GameStateManager_IslandLoadComplete() {
        Debug.Log("GAMESTATEMANAGER: Island Load Complete.");
        if (null != onIslandLoadComplete) {
            onIslandLoadComplete();
        }
        GameStateManager.Instance.IslandLoadComplete -= GameStateManager_IslandLoadComplete;
    }

    /// <summary>
    /// Unloads the current state, waits for the server, loads the base state and then picks a
    /// destination. With the tutorial complete, an active board plus an available daily spin leads
    /// to the zodiac charts. So does having no board while freeBoardId is nonzero. Every other case
    /// loads the island: for example, a board is present but hasDailySpin is false, or there is no
    /// board and freeBoardId is 0.
    /// </summary>
    private System.Collections.IEnumerator PerformLoadPlayerState(int islandId)
    {
        DoStatusUpdate("LOADING_PLAYER_STATE");

        GameStateManager.Instance.UnLoad();

        while (!GameServerState.Instance.ready()) {
            yield return null;
        }

        yield return StartCoroutine(GameStateManager.Instance.LoadBase());

        if (GameServerState.Instance.getPlayerTutorialComplete(null)) {
            SpinnerBoardProgress progress = GameServerState.Instance.getActivePlayer().getActiveBoardProgress();
            int freeBoardId = Game.Shared.SpinnerBoardStaticBase.GetAssociatedFreeBoard(GameServerState.Instance.getTime());
            bool isSpinningForFree = progress == null && freeBoardId != 0;

            if ((progress != null && GameServerState.Instance.hasDailySpin()) || isSpinningForFree) {
                LoadZodiacCharts();
            } else {
                LoadIsland(islandId);
            }
        } else {
            LoadIsland(islandId);
        }
    }

    /// <summary>
    /// The work inside OnScreenObscured runs while the transition covers the screen: input is
    /// disabled, the load UI is destroyed, preloaded prefabs are cleared and the island load
    /// starts. Input comes back only in OnTransitionComplete.
    /// </summary>
    private void LoadIsland(int islandId) {
        IslandTransition transition = new IslandTransition {
        OnScreenObscured = delegate {
            // disable input
            GameStateManager.Instance.SetInputEnabled(false);
    
            // hide the login and load screen
            Destroy(LoadGameUI);

            // remove preloaded ui objects
            UIManager.Instance.ClearPreloadedPrefabs();
    
            unregisterAuthChange();
    
            GameStateManager.Instance.LoadIsland(islandId, true);
            },
    
            OnTransitionComplete = delegate {
                // enable input
                GameStateManager.Instance.SetInputEnabled(true);
            }
        };
        Prime31.TransitionKit.TransitionKit.instance.transitionWithDelegate(transition);
    }

    /// <summary>
    /// Does the same teardown as LoadIsland but enables the HUD context bar and leaves the loading
    /// to the transition's loadCoroutine, with no island load call.
    /// </summary>
    private void LoadZodiacCharts() {
        FadeTransition transition = new FadeTransition {
        OnScreenObscured = delegate {
            // disable input
            GameStateManager.Instance.SetInputEnabled(false);
            // hide the login and load screen
            Destroy(LoadGameUI);
            // remove preloaded ui objects
            UIManager.Instance.ClearPreloadedPrefabs();
            unregisterAuthChange();
            UIManager.Instance.hud.contextbar_.Enable();
            },

            OnTransitionComplete = delegate {
                // enable input
                GameStateManager.Instance.SetInputEnabled(true);
            }
        };
        // Color takes components from 0 to 1, so each byte value is divided by 255.
        transition.fadeToColor = new Color(28f / 255f, 3f / 255f, 42f / 255f);
        transition.loadCoroutine = GameStateManager.Instance.LoadZodiacChartsCo();
        Prime31.TransitionKit.TransitionKit.instance.transitionWithDelegate(transition);
    }

    private void LateUpdate()
    {
        if (lastVolume != AudioListener.volume) {
            GameServerState.SendMetricEvent("audio_settings", new []{"volume", AudioListener.volume.ToString()});
            lastVolume = AudioListener.volume;
        }

        // Pumps the server state once per frame while the flag is set. Exceptions are logged
        // rather than propagated, so later frames keep calling update.
        if (runningCoroutine) {
            try {
                GameServerState.Instance.update();
            } catch (Exception e) {
                Debug.LogErrorFormat("GameServerState Exception:\n{0}", e);
            }
        }
    }
    
    /// <summary>
    /// Resuming always notifies the server state, but a pause is forwarded only after startServer
    /// has initialized it.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause) {
            GameServerState.Instance.OnAppFocus();
        }
        else if(serverStateReady) {
            GameServerState.Instance.OnAppPause();
        }
    }

    void OnApplicationQuit() {
        GameServerState.Instance.OnAppQuit();
    }

    /// <summary>
    /// Status updates with a zero denominator show only the localized text, without a percentage.
    /// </summary>
    void DoStatusUpdate(string status, float numerator = 0, float denominator = 0) {
        DoStatusUpdate(new DLC.GlobalLookupManager.StatusUpdate {
            status = status,
            numerator = numerator,
            denominator = denominator
        });
    }

    /// <summary>
    /// When denominator is positive, the numerator itself appears as the percentage, rounded to one
    /// decimal: 42.37 becomes Round(423.7)/10 = 42.4 and is shown as "text: 42.4%". Denominator
    /// only chooses this branch. A metric is sent only when the label text changed and the status
    /// key differs from the last one sent.
    /// </summary>
    void DoStatusUpdate(DLC.GlobalLookupManager.StatusUpdate statusUpdate) {
        if (statusUpdate.denominator > 0) {
            if (updateMenuText(string.Format("{0}: {1:0.0}%", UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(statusUpdate.status), Mathf.Round(statusUpdate.numerator * 10) / 10f))) {
                if (string.Compare(loadscreenStatus, statusUpdate.status) != 0) {
                    GameServerState.SendMetricEvent("loadScreen_event", new[]{"value", statusUpdate.status});
                }
                loadscreenStatus = statusUpdate.status;
            }
        } else {
            if (updateMenuText(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(statusUpdate.status))) {
                if (string.Compare(loadscreenStatus, statusUpdate.status) != 0) {
                    GameServerState.SendMetricEvent("loadScreen_event", new[]{"value", statusUpdate.status});
                }
                loadscreenStatus = statusUpdate.status;
            }
        }
    }

    string loadscreenStatus;
    int loadCount = 0;
    string labelString;
    /// <summary>
    /// Returns true only when txt differs from the last text shown. labelString is stored only when
    /// the label exists, so with no label every call counts as a change. loadCount numbers the log
    /// lines.
    /// </summary>
    bool updateMenuText(string txt) {
        if (txt.CompareTo(labelString) != 0) {
            Debug.LogFormat("LoadScreen ({1}): {0}", txt, loadCount++);
            if (LoadGameUIStatusLabel != null)  {
                LoadGameUIStatusLabel.text = labelString = txt;
            }

            return true;
        }

        return false;
    }

    // Result of UnityCommon.VFS.OnLowSpace
    private void VFS_OnLowSpace(long remaining)
    {
        // Fire once
        UnityCommon.VFS.OnLowSpace -= VFS_OnLowSpace;

        // Pop as many UI items that we can so this becomes the front menu.
        UIManager.Instance.PopAll();

        // Notify the user
        var notification = UIManager.Instance.DisplayNotification("ERROR_INSUFFICIENT_DISK_SPACE");
        // Closing the notification quits the application.
        var ui = notification.GetComponent<NotificationScript>();
        ui.NotificationDismissed += OnLowSpaceDismissed;

        // Disabling UIManager keeps the rest of the UI from being used while the notification is
        // up.
        UIManager.Instance.enabled = false;
    }

    public void OnLowSpaceDismissed(NotificationScript sender)
    {
        sender.NotificationDismissed -= OnLowSpaceDismissed;

        Application.Quit();
    }
}

/// <summary>
/// Gives the generic object reference a concrete serializable type so that dlcTextSources can be
/// filled in the inspector.
/// </summary>
[Serializable]
public class QUANEROSourceBaseRef : DLC.ObjectRef<Localization.Sources.QUANEROSourceBase>
{ }
