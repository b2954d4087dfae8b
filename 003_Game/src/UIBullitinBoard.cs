/*
 * Opens the bulletin menu and requests the news list on Start. When the list arrives, it triggers
 * a bulletin update and repopulates the menu if it is open. Popping the menu unsubscribes, removes
 * the notification and returns to the idle animation.
 */
using UnityEngine;
using Sirenix.OdinInspector;

//--------------------------------------------------------------------------------
public class UIBullitinBoard : UIStructure
//--------------------------------------------------------------------------------
{
	[ShowInInspector]
	public GameObject	bulletinNotificationIconPrefab;

	/// <summary>
	/// Non-null only while the menu is open; DisplayMenu sets it and menuWasPopped clears it.
	/// </summary>
	private BulletinMenuScript menuScript;
	private bool			enableNotificationFlag;

	//--------------------------------------------------------------------------------
	protected override void DisplayMenu()
	//--------------------------------------------------------------------------------
	{
		activeMenu = UIManager.Instance.PushMenu("menu_bulletinboard", null);
		menuScript = activeMenu.GetComponent<BulletinMenuScript>();

		menuScript.target = this;
		menuScript.Init();
		menuScript.PopEvent += menuWasPopped;
	}

	//--------------------------------------------------------------------------------
	protected override void Start()
	//--------------------------------------------------------------------------------
	{
		base.Start();
		
		// Subscribed before the request, so the handler is in place when the load completes. It is
		// removed in OnDestroy.
		BulletinNews.NewsList.onNewsListLoaded += newsListRecieved;

		// Without a localization singleton the query is "game=msm2&platform=android&lang=en".
		string articleQueryString = "game=msm2";
		articleQueryString += "&platform=";
		articleQueryString += "android";
		articleQueryString += "&lang=";
		if(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Exists)
			articleQueryString += UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.CurrentLanguage;
		else
			articleQueryString += "en";

		ads.UnityAdManager.LoadNewsFlash("news_list", articleQueryString);
	}

	//--------------------------------------------------------------------------------
	protected override void OnDestroy()
	//--------------------------------------------------------------------------------
	{
		BulletinNews.NewsList.onNewsListLoaded -= newsListRecieved;
        base.OnDestroy();
    }

	//--------------------------------------------------------------------------------
	public override GameObject CreateNotificationObject()
	//--------------------------------------------------------------------------------
	{
		GameObject ntflo = GameObject.Instantiate(bulletinNotificationIconPrefab);
		NotificationIcon ni = ntflo.GetComponent<NotificationIcon>();
		ni.Init(this);
		ReparentNotifiation(ntflo);
		RegisterNotification(ni);

		return ntflo;
	}

	//--------------------------------------------------------------------------------
	void newsListRecieved()
	//--------------------------------------------------------------------------------
	{
		Game.GameServerState.Instance.triggerBulletinUpdate();

		// Repopulates only when a menu is open and the news data has loaded.
		if(menuScript != null && Game.GameServerState.Instance.getBulletinNews().isDataLoaded())
		{
			menuScript.populateList();
		}
	}

	//--------------------------------------------------------------------------------
	void menuWasPopped()
	//--------------------------------------------------------------------------------
	{
		// Unsubscribes before dropping the reference, so a later menu never reaches a stale
		// handler.
		menuScript.PopEvent -= menuWasPopped;
		menuScript = null;

		DestroyNotification();
		enableNotificationFlag = false;

		if(idleAnim != null)
		{
			SetAnimation(idleAnim.GetAnimation(InstanceItem.getLevel()));
		}
	}
}
