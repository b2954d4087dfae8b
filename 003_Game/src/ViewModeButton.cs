/*
 * HUD button that toggles view mode. Turning it on registers the button for the Android back key,
 * and a back press toggles it off again through OnClick. Registering and unregistering happen only
 * when no player is set or the player's tutorial is complete. Each toggle swaps the sprite and
 * informs the HUD.
 */
using Game;
using UnityEngine;

public class ViewModeButton : MonoBehaviour, IAndroidBackHandleable
{
	public int normalFOV;

	public int viewModeFOV;

	public AlphaSprite viewModeOn;

	public AlphaSprite viewModeOff;

	public UI2DSprite buttonSprite;

	private bool viewModeEnabled;

	public bool ViewModeEnabled
	{
		get
		{
			return this.viewModeEnabled;
		}
	}

	private void OnClick()
	{
		if (this.viewModeEnabled)
		{
			if (!GameServerState.Instance.playerIsSet || (GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete(null)))
			{
				AndroidInputRouter.Instance.Unregister(this);
			}
		}
		else if (!GameServerState.Instance.playerIsSet || (GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete(null)))
		{
			AndroidInputRouter.Instance.Register(this);
		}
		this.viewModeEnabled = !this.viewModeEnabled;
		this.buttonSprite.sprite2D = ((!this.viewModeEnabled) ? this.viewModeOff : this.viewModeOn);
		base.GetComponent<UIButton>().normalSprite2D = this.buttonSprite.sprite2D;
		UIManager.Instance.hud.SetViewModeEnabled(this.viewModeEnabled);
		UIManager.Instance.hud.GetComponent<HUDScript>().HUDButtonPressed();
	}

	/// <summary>
	/// Accepts every back press while registered.
	/// </summary>
	public bool CanHandlePress()
	{
		return true;
	}

	public void AndroidBackPressed()
	{
		this.OnClick();
	}
}
