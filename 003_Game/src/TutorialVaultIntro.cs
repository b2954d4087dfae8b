/*
 * Opens the banner and starts a delayed camera pan to the vault. When the banner reports open, it
 * makes the vault touchable and marks it with a downward notification. The first menu push whose
 * top menu has a VaultMenuScript ends the step.
 */
using System.Collections;

public class TutorialVaultIntro : TutorialBase
{
	UIGameEntity vault;
	
	public TutorialVaultIntro()
	{
	}
	
	public override void Init()
	{
		base.Init();
		menu.OpenBannerWindow();

		StartCoroutine(FocusOnVault());
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (bannerOpen)
		{
			// The vault is the first static entity listed in the tutorial data.
			vault = FindUIGameEntity(data.TutorialEntityStatic[0]);
			vault.AllowTouch = true;
			
			ActivateNotification(UIManager.Instance.hud.notificationIconRoot,
				vault,
				new UnityEngine.Vector2(0,2.5f),
				true,
				NotificationDirection.DIRECTION_DOWN);
				
			UIManager.Instance.MenuPushed += VaultMenuOpened;
		}
	}

	void VaultMenuOpened(string menuName)
	{
		if (UIManager.Instance.TopMenu().GetComponent<VaultMenuScript>() != null)
		{
			// Unsubscribing first stops any later push from completing the step again.
			UIManager.Instance.MenuPushed -= VaultMenuOpened;
			
			EnableMenuExit(UIManager.Instance.TopMenu().GetComponent<VaultMenuScript>(), null, false);

			DestroyNotification();

			CompleteTutorial(TutorialCompleteAction.STEP_FORWARD);
		}
	}

	IEnumerator FocusOnVault()
	{
		// After 0.75 seconds the camera focuses on the vault position plus its centre offset,
		// keeping the current zoom.
		yield return new UnityEngine.WaitForSeconds(0.75f);

		UnityEngine.Camera.main.GetComponent<CameraScroller>().FocusOn(vault.transform.position + vault.CameraCenterOffset, UnityEngine.Camera.main.GetComponent<CameraScroller>().CurrentZoom, 1.3f);
	}
}
