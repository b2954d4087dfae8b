/*
 * Chooses which market menu to open when the market building is touched, based on visiting state
 * and player level.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Game;

public class UIMarket : UIStructure {
    protected override void DisplayMenu () {
        // A visitor whose level reaches the market's unlock level gets the user market, loaded for
        // the UI user's id. Every other case gets the selection menu.
        if (GameServerState.Instance.isVisiting() && 
            GameServerState.Instance.getActivePlayer().getLevel() >= 
            GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
            // The visitor has unlocked the market at the current island
            activeMenu = UIManager.Instance.PushMenu("menu_market_user");
            MarketMenuUser menuScript = activeMenu.GetComponent<MarketMenuUser>();
            menuScript.target = this;
            menuScript.Init(false);
            menuScript.FetchMarket(GameServerState.Instance.getUIUserId());
        } else {
            activeMenu = UIManager.Instance.PushMenu("menu_market_selection");
            MenuScript menuScript = activeMenu.GetComponent<MenuScript>();
            menuScript.target = this;
            menuScript.Init();
        }
    }

    public override void Select () {
        if( ! AllowTouch ) {
            return;
        }

        // Visitors, and owners below this building's required level, go straight to the menu
        // instead of the base selection.
        if( GameServerState.Instance.isVisiting() || GameServerState.Instance.getPlayerLevel() < InstanceItem.getStaticData().getLevel() ) {
            DisplayMenu();
        }
        else {
            base.Select();
        }
    }

    public override bool CanSelect() {
        // Selection is allowed exactly when touch is allowed.
        return AllowTouch;
    }
}
