/*
 * Help menu for a satellite island with two tabbed pages, island info and monster list. Init
 * stores the island id, disables the HUD context bar and chooses which page to show.
 * SetVisibleCategory sets both tab toggles and page objects, then TabChanged disables the selected
 * tab's button and initializes each active page with the stored id. Pop re-enables the context bar
 * and, while allowMapMenu is true, pushes the map menu.
 */
using Game.Shared;
using UnityCommon.Singleton;
using UnityEngine;

public class SatelliteHelpMenuScript : MenuScript
{
    public enum Tabs
    {
        ISLAND_INFO,
        MONSTER_LIST
    }

    public SatelliteMonsterList monsterList;
    public SatelliteIslandInfo islandInfo;
    public GameObject infoTab;
    public GameObject monstersTab;

    /// <summary>
    /// Stays -1 until Init; pages initialized before then receive -1.
    /// </summary>
    private int islandId = -1;
    public bool allowMapMenu = true;
   
    public override void Pop()
    {
        base.Pop();
        UIManager.Instance.hud.contextbar_.Enable();
        this.TransitionComplete();
        if (this.allowMapMenu)
        {
            UIManager.Instance.PushMenu("menu_map", null);
        }
    }

    public void Init(int islandId)
    {
        this.islandId = islandId;
        ScaleToScreen();
        UIManager.Instance.hud.contextbar_.Disable();
        // If both pages are active or both inactive, the island info tab is forced. If exactly one
        // is active, that page is kept and only initialized.
        if (this.monsterList.gameObject.activeSelf == this.islandInfo.gameObject.activeSelf)
        {
            SetVisibleCategory(Tabs.ISLAND_INFO);
        }
        else
        {
            InitializePages();
        }
    }

    public void SetVisibleCategory(Tabs tab)
    {
        // Toggle values are written before TabChanged reads them back to enable the buttons.
        this.monstersTab.GetComponent<UIToggle> ().value = (tab == Tabs.MONSTER_LIST);
        monsterList.gameObject.SetActive(tab == Tabs.MONSTER_LIST);
        this.infoTab.GetComponent<UIToggle> ().value = (tab == Tabs.ISLAND_INFO);
        islandInfo.gameObject.SetActive(tab == Tabs.ISLAND_INFO);
        TabChanged();
    }
    /// <summary>
    /// Sets the tab visible or not visible.  If the tab's active state toggled, the page won't auto change to the
    /// active tab.  It will preserve the last used tab, as long as it's active.
    /// </summary>
    /// <param name="tab">Tab.</param>
    /// <param name="active">If set to <c>true</c> visible and clickable, otherwise hidden.</param>
    public void SetTabActive(Tabs tab, bool active)
    {
        switch(tab)
        {
            case Tabs.ISLAND_INFO:
                this.infoTab.gameObject.SetActive(active);
                break;
            case Tabs.MONSTER_LIST:
                this.monstersTab.gameObject.SetActive(active);
                break;
        }
    }
    
    public void TabChanged()
    {
        // The selected tab's button is disabled so it can't be pressed again; the other stays
        // clickable.
        this.monstersTab.GetComponent<UIButton>().isEnabled = !monstersTab.GetComponent<UIToggle> ().value;
        this.infoTab.GetComponent<UIButton>().isEnabled = !infoTab.GetComponent<UIToggle> ().value;
        InitializePages();
    }

    private void InitializePages()
    {
        // Only active pages are initialized, so a hidden page loads its data when its tab is next
        // chosen.
        if (this.islandInfo.gameObject.activeSelf)
            islandInfo.Init(islandId);
        if (monsterList.gameObject.activeSelf)
            monsterList.Init(this, islandId);
    }

    /// <summary>
    /// A touch that passes through to the camera scroller closes this menu.
    /// </summary>
    protected override void cameraScroller_TouchPassed()
    {
        UIManager.Instance.PopSpecificMenu(this.gameObject);
    }
}
