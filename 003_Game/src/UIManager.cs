using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityCommon.Singleton;
using Game;
using Game.Shared;
using Game.Shared.Command;

/// <summary>
/// Root of the screens: loads the HUD and keeps the menu stack. Each menu is a GameObject made from
/// the prefab of the same name and parented under this object (or under frontPopupRoot for
/// popups); the top of the stack is the menu the player works with. Queued menus are made at once
/// but kept inactive, and open one by one whenever no menu is open; disabling this component holds
/// the queue back.
/// </summary>
public class UIManager : SingletonBehaviour<UIManager>
{
    // Popups that the game opens through the Display* calls.
    private const string NOTIFICATION_MENU = "menu_popup_notification";
    private const string CONFIRMATION_MENU = "menu_popup_confirmation";
    private const string BUY_MATERIALS_MENU = "menu_popup_buy_materials";
    private const string BUY_CURRENCY_MENU = "menu_popup_buy_currency";

    public delegate void MenuPushedDelegate(string menuName);
    public delegate void MenuPoppedDelegate();
    public delegate void StartCompleteDelegate();

    /// <summary>
    /// Raised after a menu went on top of the stack, with the name it was pushed under.
    /// </summary>
    public event MenuPushedDelegate MenuPushed;

    /// <summary>
    /// Raised after a menu left the stack; its object may still be playing its exit.
    /// </summary>
    public event MenuPoppedDelegate MenuPopped;

    /// <summary>
    /// Raised once a UIManager has started and its preloaded menus are known, so code that runs
    /// across a scene reload can open menus again.
    /// </summary>
    public static event StartCompleteDelegate OnStartComplete;

    // Set by LoadHUD.
    [NonSerialized]
    public HUDScript hud;

    // HUD prefab, loaded and instantiated by LoadHUD.
    public PrefabRef hudPrefab;

    // Star chart mini-game scene root, loaded by GameStateManager.LoadZodiacChartsCo.
    public PrefabRef zodiacChartsPrefab;

    // Parent for popups that have to show above every menu.
    public GameObject frontPopupRoot;

    // Area within which popups anchored to world objects are kept.
    public UIWidget frontPopupBoundsWidget;

    // Menus this manager can open, found by prefab name.
    public List<GameObject> menuPrefabs = new List<GameObject>();

    // Menus only needed while the game loads; dropped with ClearPreloadedPrefabs.
    public MenuPrefabListRef preloadedMenus;

    // Set before leaving the app for a system screen, so coming back is not treated as a resume.
    public bool blockAdsOnFocus;

    private Dictionary<string, GameObject> menuLookup = new Dictionary<string, GameObject>();
    private List<string> preloadedNames = new List<string>();

    private List<GameObject> menuStack = new List<GameObject>();
    private List<string> menuNames = new List<string>();
    private List<GameObject> queuedMenus = new List<GameObject>();
    private List<string> queuedNames = new List<string>();
    private List<GameObject> closingMenus = new List<GameObject>();
    private List<GameObject> hiddenMenus = new List<GameObject>();
    private List<MenuScript> watchedScripts = new List<MenuScript>();

    protected override void Awake()
    {
        base.Awake();

        // Without a scene-set popup root, popups get one made here.
        if (frontPopupRoot == null)
        {
            frontPopupRoot = new GameObject("FrontPopupRoot");
            frontPopupRoot.transform.SetParent(transform, false);
        }

        for (int i = 0; i < menuPrefabs.Count; i++)
        {
            if (menuPrefabs[i] != null)
            {
                menuLookup[menuPrefabs[i].name] = menuPrefabs[i];
            }
        }
    }

    private IEnumerator Start()
    {
        if (preloadedMenus)
        {
            DLC.WaitForObjLoadRequest<MenuPrefabList> request = new DLC.WaitForObjLoadRequest<MenuPrefabList>(preloadedMenus);
            yield return request;

            if (request.Result != null)
            {
                for (int i = 0; i < request.Result.menuPrefabs.Count; i++)
                {
                    GameObject prefab = request.Result.menuPrefabs[i];
                    // Menus set on the scene win over preloaded ones of the same name.
                    if (prefab != null && !menuLookup.ContainsKey(prefab.name))
                    {
                        menuLookup[prefab.name] = prefab;
                        preloadedNames.Add(prefab.name);
                    }
                }
            }
        }

        if (OnStartComplete != null)
        {
            OnStartComplete();
        }
    }

    private void Update()
    {
        WatchMenuScripts();

        closingMenus.RemoveAll(m => m == null);

        // The next queued menu opens only once every menu has closed.
        if (queuedMenus.Count > 0 && menuStack.Count == 0)
        {
            GameObject menu = queuedMenus[0];
            string menuName = queuedNames[0];
            queuedMenus.RemoveAt(0);
            queuedNames.RemoveAt(0);

            if (menu != null)
            {
                menu.SetActive(true);
                AddToStack(menu, menuName, menu.transform.parent == frontPopupRoot.transform);

                // It shows as it opens (a menu's Start may leave that out, e.g. the FOV screen's).
                MenuScript[] scripts = menu.GetComponents<MenuScript>();
                for (int i = 0; i < scripts.Length; i++)
                {
                    scripts[i].Show();
                }
            }
        }
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        // The flag covers one trip out of the app only.
        if (focusStatus)
        {
            blockAdsOnFocus = false;
        }
    }

    protected override void OnDestroy()
    {
        for (int i = 0; i < watchedScripts.Count; i++)
        {
            if (watchedScripts[i] != null)
            {
                watchedScripts[i].ReadyToPop -= Menu_ReadyToPop;
            }
        }
        watchedScripts.Clear();

        base.OnDestroy();
    }

    #region HUD

    public IEnumerator LoadHUD()
    {
        if (hud != null)
        {
            Destroy(hud.gameObject);
            hud = null;
        }

        if (!hudPrefab)
        {
            Debug.LogError("UIManager: no HUD prefab set.");
            yield break;
        }

        DLC.WaitForObjLoadRequest<GameObject> request = new DLC.WaitForObjLoadRequest<GameObject>(hudPrefab);
        yield return request;

        if (request.Result == null)
        {
            Debug.LogError("UIManager: HUD prefab could not be loaded.");
            yield break;
        }

        GameObject hudObject = NGUITools.AddChild(gameObject, request.Result);
        hud = hudObject.GetComponent<HUDScript>();
    }

    /// <summary>
    /// True when the screen position lies on a UI element, so the touch is not meant for the island.
    /// </summary>
    public bool HUDElementTouched(Vector2 screenPosition)
    {
        return UICamera.Raycast(new Vector3(screenPosition.x, screenPosition.y, 0f));
    }

    public void LeaveFriendIsland()
    {
        PopAll();
        hud.contextbar_.Disable();
        GameServerState.Instance.returnHome();
    }

    #endregion

    #region Menu prefabs

    public bool HasMenu(string menuName)
    {
        return FindMenuPrefab(menuName) != null;
    }

    public void ClearPreloadedPrefabs()
    {
        for (int i = 0; i < preloadedNames.Count; i++)
        {
            menuLookup.Remove(preloadedNames[i]);
        }
        preloadedNames.Clear();
    }

    /// <summary>
    /// Scene-set and preloaded menus first; any other menu prefab is loaded by its name, from the
    /// DLC bundle that lists it under that name, else from Resources.
    /// </summary>
    private GameObject FindMenuPrefab(string menuName)
    {
        if (string.IsNullOrEmpty(menuName))
        {
            return null;
        }

        GameObject prefab;
        if (!menuLookup.TryGetValue(menuName, out prefab) || prefab == null)
        {
            prefab = LoadMenuFromDLC(menuName) ?? Resources.Load<GameObject>(menuName);
            if (prefab != null)
            {
                menuLookup[menuName] = prefab;
            }
        }

        return prefab;
    }

    private static GameObject LoadMenuFromDLC(string menuName)
    {
        DLC.GlobalLookupData data = DLC.GlobalLookupManager.Instance.globalData;
        DLC.GlobalLookupData.GUID entry = data != null ? data.GetPath(menuName) : null;
        if (entry == null)
        {
            return null;
        }

        string bundle = data.bundleInfo[entry.bundleIndex].realtiveUrlPath;
        return DLC.GlobalLookupManager.Instance.LoadBundleSync(bundle) ? DLC.GlobalLookupManager.Instance.GetAssetFromBundle(bundle, entry.path) as GameObject : null;
    }

    private GameObject CreateMenu(string menuName, GameObject parent)
    {
        GameObject prefab = FindMenuPrefab(menuName);
        if (prefab == null)
        {
            Debug.LogError("UIManager: no menu named " + menuName);
            return null;
        }

        return NGUITools.AddChild(parent != null ? parent : gameObject, prefab);
    }

    #endregion

    #region Menu stack

    /// <summary>
    /// Opens the named menu on top of the others. Menus pushed under frontPopupRoot are popups and
    /// leave the menu below them showing; any other menu hides the one below until it closes.
    /// </summary>
    public GameObject PushMenu(string menuName, GameObject parent = null)
    {
        GameObject menu = CreateMenu(menuName, parent);
        if (menu == null)
        {
            return null;
        }

        AddToStack(menu, menuName, parent != null && parent == frontPopupRoot);
        return menu;
    }

    /// <summary>
    /// Makes the named menu now and inits it, as its callers leave that to the queue (and a caller
    /// may init it further, e.g. the level-up menu with its level); it waits inactive and opens
    /// once no other menu is open.
    /// </summary>
    public GameObject QueueMenu(string menuName, GameObject parent = null)
    {
        GameObject menu = CreateMenu(menuName, parent);
        if (menu == null)
        {
            return null;
        }

        MenuScript[] scripts = menu.GetComponents<MenuScript>();
        for (int i = 0; i < scripts.Length; i++)
        {
            scripts[i].Init();
        }
        menu.SetActive(false);
        queuedMenus.Add(menu);
        queuedNames.Add(menuName);
        return menu;
    }

    public void PopMenu()
    {
        GameObject top = TopMenu();
        if (top != null)
        {
            PopSpecificMenu(top);
        }
    }

    /// <summary>
    /// Asks the menu to close. A menu that does not allow popping stays where it is; otherwise it
    /// leaves the stack at once and its object is destroyed when its exit is done.
    /// </summary>
    public void PopSpecificMenu(GameObject menu)
    {
        if (menu == null)
        {
            return;
        }

        int queued = queuedMenus.IndexOf(menu);
        if (queued >= 0)
        {
            queuedMenus.RemoveAt(queued);
            queuedNames.RemoveAt(queued);
            Destroy(menu);
            return;
        }

        // Already on its way out, or not a menu of this manager.
        if (!menuStack.Contains(menu) || closingMenus.Contains(menu))
        {
            return;
        }

        MenuScript[] scripts = menu.GetComponents<MenuScript>();
        if (scripts.Length == 0)
        {
            RemoveFromStack(menu);
            Destroy(menu);
            return;
        }

        bool accepted = false;
        MenuScript.PopEventDelegate onPop = delegate { accepted = true; };

        closingMenus.Add(menu);
        for (int i = 0; i < scripts.Length; i++)
        {
            Watch(scripts[i]);
            scripts[i].PopEvent += onPop;
        }

        for (int i = 0; i < scripts.Length; i++)
        {
            scripts[i].PopMenu();
        }

        for (int i = 0; i < scripts.Length; i++)
        {
            scripts[i].PopEvent -= onPop;
        }

        if (accepted)
        {
            // The menu may have finished its exit already, in which case it is gone from both lists.
            RemoveFromStack(menu);
        }
        else
        {
            closingMenus.Remove(menu);
        }
    }

    /// <summary>
    /// Pops every open menu, top first. Menus that refuse to close stay; queued menus stay queued.
    /// </summary>
    public void PopAll()
    {
        List<GameObject> open = new List<GameObject>(menuStack);
        for (int i = open.Count - 1; i >= 0; i--)
        {
            PopSpecificMenu(open[i]);
        }
    }

    public GameObject TopMenu()
    {
        // Destroyed menus drop out of the stack here.
        while (menuStack.Count > 0 && menuStack[menuStack.Count - 1] == null)
        {
            menuStack.RemoveAt(menuStack.Count - 1);
            menuNames.RemoveAt(menuNames.Count - 1);
        }

        return menuStack.Count > 0 ? menuStack[menuStack.Count - 1] : null;
    }

    public int ActiveMenus()
    {
        return menuStack.Count;
    }

    /// <summary>
    /// The topmost open menu holding a component of type T, or null.
    /// </summary>
    public T FindActiveMenuOfType<T>() where T : Component
    {
        for (int i = menuStack.Count - 1; i >= 0; i--)
        {
            if (menuStack[i] == null)
            {
                continue;
            }

            T[] found = menuStack[i].GetComponents<T>();
            if (found.Length > 0)
            {
                return found[0];
            }
        }

        return null;
    }

    private void AddToStack(GameObject menu, string menuName, bool popup)
    {
        GameObject below = TopMenu();
        if (below != null && !popup)
        {
            MenuScript[] belowScripts = below.GetComponents<MenuScript>();
            for (int i = 0; i < belowScripts.Length; i++)
            {
                belowScripts[i].Hide();
            }
            hiddenMenus.Add(below);
        }

        menuStack.Add(menu);
        menuNames.Add(menuName);

        MenuScript[] scripts = menu.GetComponents<MenuScript>();
        for (int i = 0; i < scripts.Length; i++)
        {
            Watch(scripts[i]);
        }

        if (MenuPushed != null)
        {
            MenuPushed(menuName);
        }
    }

    private void RemoveFromStack(GameObject menu)
    {
        int index = menuStack.IndexOf(menu);
        if (index < 0)
        {
            return;
        }

        menuStack.RemoveAt(index);
        menuNames.RemoveAt(index);
        hiddenMenus.Remove(menu);

        // A menu hidden by the one that closed shows again once it is back on top.
        GameObject top = TopMenu();
        if (top != null && hiddenMenus.Remove(top))
        {
            MenuScript[] scripts = top.GetComponents<MenuScript>();
            for (int i = 0; i < scripts.Length; i++)
            {
                scripts[i].Show();
            }
        }

        if (MenuPopped != null)
        {
            MenuPopped();
        }
    }

    private void Watch(MenuScript script)
    {
        if (script != null && !watchedScripts.Contains(script))
        {
            watchedScripts.Add(script);
            script.ReadyToPop += Menu_ReadyToPop;
        }
    }

    /// <summary>
    /// Menu scripts added to an open menu after it was pushed are watched from the next frame on.
    /// </summary>
    private void WatchMenuScripts()
    {
        watchedScripts.RemoveAll(s => s == null);
        for (int i = 0; i < menuStack.Count; i++)
        {
            if (menuStack[i] == null)
            {
                continue;
            }

            MenuScript[] scripts = menuStack[i].GetComponents<MenuScript>();
            for (int j = 0; j < scripts.Length; j++)
            {
                Watch(scripts[j]);
            }
        }
    }

    /// <summary>
    /// A menu is done with its exit. Menus that closed themselves without going through this
    /// manager leave the stack here.
    /// </summary>
    private void Menu_ReadyToPop(GameObject menu)
    {
        if (menu == null)
        {
            return;
        }

        MenuScript[] scripts = menu.GetComponents<MenuScript>();
        for (int i = 0; i < scripts.Length; i++)
        {
            scripts[i].ReadyToPop -= Menu_ReadyToPop;
            watchedScripts.Remove(scripts[i]);
        }

        RemoveFromStack(menu);
        closingMenus.Remove(menu);
        Destroy(menu);
    }

    #endregion

    #region Popups

    /// <summary>
    /// Shows a message with an OK button; the text is a localization key or plain text.
    /// </summary>
    public GameObject DisplayNotification(string notificationText)
    {
        GameObject popup = PushMenu(NOTIFICATION_MENU, frontPopupRoot);
        if (popup != null)
        {
            popup.GetComponent<NotificationScript>().Init(notificationText);
        }
        return popup;
    }

    /// <summary>
    /// Asks a yes/no question with already localized text; callers listen to its ConfirmationScript.
    /// </summary>
    public GameObject DisplayConfirmation(string confirmationText)
    {
        GameObject popup = PushMenu(CONFIRMATION_MENU, frontPopupRoot);
        if (popup != null)
        {
            popup.GetComponent<ConfirmationScript>().Init(confirmationText);
        }
        return popup;
    }

    /// <summary>
    /// Lists the items the command costs and offers to buy the missing ones.
    /// </summary>
    public GameObject DisplayBuyMaterials(string confirmationText, ServerCommand command)
    {
        GameObject popup = PushMenu(BUY_MATERIALS_MENU, frontPopupRoot);
        if (popup != null)
        {
            popup.GetComponent<BuyMaterialsConfirmationScript>().Init(confirmationText, command);
        }
        return popup;
    }

    /// <summary>
    /// Tells the player the currency for the command is short; confirming opens the store for it.
    /// </summary>
    public GameObject DisplayBuyCurrency(string confirmationText, ServerCommand command)
    {
        GameObject popup = PushMenu(BUY_CURRENCY_MENU, frontPopupRoot);
        if (popup != null)
        {
            BuyMaterialsConfirmationScript script = popup.GetComponent<BuyMaterialsConfirmationScript>();
            script.Init(confirmationText, command);
            script.ConfirmationSubmitted += BuyCurrency_ConfirmationSubmitted;
        }
        return popup;
    }

    private void BuyCurrency_ConfirmationSubmitted(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (!args.confirmed)
        {
            return;
        }

        BuyMaterialsConfirmationScript script = sender as BuyMaterialsConfirmationScript;
        if (script == null || script.Items == null)
        {
            return;
        }

        // The store opens on the first currency among the costs.
        for (int i = 0; i < script.Items.Count; i++)
        {
            int id = script.Items[i].entity.getDatabaseID();
            if (id == GameServerStateBase.DiamondsID())
            {
                HUDScript.ShowDiamondIAPStatic();
                return;
            }
            if (id == GameServerStateBase.CoinsID())
            {
                HUDScript.ShowCoinIAPStatic();
                return;
            }
        }
    }

    #endregion
}
