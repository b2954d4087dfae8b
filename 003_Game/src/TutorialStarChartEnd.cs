/*
 * Drives the last star-chart tutorial step: a banner opens, and when its text finishes the map and
 * context bar are unlocked and a notification may point at the core island. The step then waits
 * for the player to pop a menu, which removes the notification and moves the tutorial forward. The
 * order is fixed: the MenuPopped handler is attached only after the banner text completes.
 */
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Game;

public class TutorialStarChartEnd : TutorialBase
{
    private const float NOTIFICATION_OFFSET_SCALAR = 1.25f;

    #region Init Methods
    public override void Init()
    {
        // Wires the menu's tween and text events itself before opening the banner, so
        // menu_BannerTextComplete fires when the banner text finishes.
        menu.Init(data);
        notifications = new List<GameObject>();
        menu.PopupTweenComplete += new TutorialMenu.PopupTweenCompleteHandler(menu_PopupTweenComplete);
        menu.BannerTweenComplete += new TutorialMenu.BannerTweenCompleteHandler(menu_BannerTweenComplete);
        menu.BannerTextComplete += new TutorialMenu.BannerTextKeyboardHandler(menu_BannerTextComplete);

        menu.OpenBannerWindow();
    }
    #endregion

    private void Instance_MenuPopped()
    {
        // Detaching at once makes the handler run for the first menu pop only, so the tutorial
        // steps forward a single time.
        UIManager.Instance.MenuPopped -= new UIManager.MenuPoppedDelegate(Instance_MenuPopped);

        DestroyNotification();

        CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
    }

    protected override void menu_BannerTextComplete()
    {
        base.menu_BannerTextComplete();

        UnlockMap();

        // enable context bar
        Dictionary<string, ContextBarButtonScript> d = UIManager.Instance.hud.contextbar_.ButtonDictionary;

        foreach (var row in d)
        {
            row.Value.SetEnabled(true);
        }
        
        // Completion is deferred until the player pops a menu, which is only possible after
        // AllowPop(true) in UnlockMap.
        UIManager.Instance.MenuPopped += new UIManager.MenuPoppedDelegate(Instance_MenuPopped);
    }

    private void UnlockMap()
    {
        MapMenuScript mms = UIManager.Instance.TopMenu().GetComponent<MapMenuScript>();
        if (mms)
        {
            mms.AllowPop(true);

            // Each child of the island table is checked; entries without a MapSatelliteEntry or
            // IslandStatic are skipped.
            List<Transform> satellites = mms.islandTable.GetChildList();

            MapSatelliteEntry island = null;

            List<MapSatelliteEntry> allEnabled = new List<MapSatelliteEntry>();

            for (int i = 0; i < satellites.Count; i++)
            {
                MapSatelliteEntry mse = satellites[i].gameObject.GetComponent<MapSatelliteEntry>();

                if (mse != null
                    && mse.IslandStatic != null)
                {
                    // The core island is identified by matching database IDs; if several match,
                    // the last one found wins.
                    if (mse.IslandStatic.getDatabaseID() == Game.Shared.GameServerStateBase.coreIsland().getDatabaseID())
                    {
                        island = mse;
                    }

                    allEnabled.Add(mse);
                }

            }

            // With no core island on the map, every valid entry is enabled and no notification is
            // shown.
            if (island == null)
            {
                for (int i = 0; i < allEnabled.Count; i++)
                {
                    allEnabled[i].SetEnabled(true, true);
                }
            }
            else
            {
                // The core island is enabled only if the player owns it; otherwise it is set
                // disabled.
                bool enable = island.IslandStatic != null && GameServerState.Instance.hasIsland(island.IslandStatic.getDatabaseID());
                island.SetEnabled(enable, true);

                if (enable)
                {
                    UIWidget w = island.gameObject.GetComponent<UIWidget>();

                    // The offset scales with the island widget's height times the map's vertical
                    // scale, e.g. height 100 at scale 1 gives (0, 0, 100, 20).
                    ActivateHUDNotification(menu.hudNotificationRoot, island.gameObject, new Vector4(0, 0, w.height * mms.gameObject.transform.localScale.y, w.height * mms.gameObject.transform.localScale.y * 0.2f), true, NotificationDirection.DIRECTION_DOWN);
                }
            }
        }


    }
}
