/// <summary>
/// Shows a banner with a next button over a locked grid and a disabled context bar, then steps
/// forward once the banner closes.
/// </summary>
public class TutorialNoggin : TutorialBase
{
	public override void Init()
	{
		base.Init();
		UIManager.Instance.hud.contextbar_.Disable();
		LockGrid();
		menu.OpenBannerWindow();
		menu.EnableBannerNextButton(true);
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (!bannerOpen)
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}
}
