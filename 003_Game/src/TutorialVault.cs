/// <summary>
/// Opens the banner with its next button enabled, and on the banner reporting closed sets the vault
/// menu exit, deselects the grid entity and steps forward.
/// </summary>
public class TutorialVault : TutorialBase
{
	public TutorialVault()
	{
	}

	public override void Init()
	{
		base.Init();
		menu.OpenBannerWindow();
		menu.EnableBannerNextButton(true);
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (!bannerOpen)
		{
			EnableMenuExit(UIManager.Instance.TopMenu().GetComponent<VaultMenuScript>(), null, true);
			
			islandGrid.DeselectEntity();
			CompleteTutorial(TutorialCompleteAction.STEP_FORWARD);
		}
	}
}
