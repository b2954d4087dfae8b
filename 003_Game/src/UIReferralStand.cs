/*
 * Structure whose menu is the referral submission screen; DisplayMenu pushes it, points it at this
 * stand and initialises it.
 */
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Singleton;
using UnityEngine;

public class UIReferralStand : UIStructure
{
    public UIReferralStand()
    {
    }

    protected override void DisplayMenu()
    {
        activeMenu = UIManager.Instance.PushMenu("menu_submit_referral");

        SubmitReferralMenuScript menu = activeMenu.GetComponent<SubmitReferralMenuScript>();

        menu.target = this;
        menu.Init();
    }
}
