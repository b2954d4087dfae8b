/*
 * Shows the bulletin board icon only when bulletin news exists, has finished loading and reports
 * unseen items, and the icon toggle allows it. The status is checked at Init and again each time
 * the news list finishes loading.
 */
using UnityEngine;
using BulletinNews;
using Game;


public class BulletinBoardNotificationIcon : NotificationIcon
{
	public override void Init(UIGameEntity entity)
	{
		base.Init(entity);
		
        NewsList.onNewsListLoaded += new NewsList.NewsListLoaded(newsListRecieved);

		SetSprite(alphaSprite);
		
		//make sure the icon is enabled based on GameServerState state.
		UpdateStatus();
	}
	
	public override void OnDestroy ()
	{
		base.OnDestroy ();

        // A newly constructed delegate still unsubscribes, because delegates compare equal by
        // target and method.
        NewsList.onNewsListLoaded -= new NewsList.NewsListLoaded(newsListRecieved);
	}
	
	private void newsListRecieved()
	{
		UpdateStatus();
	}

	protected override void UpdateStatus ()
	{
		bool available = 
			GameServerState.Instance.getBulletinNews() != null
			&& GameServerState.Instance.getBulletinNews().isDataLoaded()
			&& GameServerState.Instance.getBulletinNews().getUnseenNews();
		spriteRenderer.enabled = ToggleEnabled() && available;
	}
}
