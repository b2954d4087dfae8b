/*
 * Popup that resets the HUD, asks the game server state to load the preset named in the text
 * input, and then pops itself off the menu stack.
 */
using Game;

public class LoadPresetPopup : MenuScript {
	
	public UIInput presetNameInput;
	public UIButton addButton;

	public override void Init() {
		base.Init();
	}
	
	public override void Pop(){
		TransitionComplete();
	}
	
	public void LoadPreset() {
		UIManager.Instance.hud.GetComponent<HUDScript>().ResetHud();
		GameServerState.Instance.LoadPreset(presetNameInput.label.text);
		UIManager.Instance.PopMenu();
	}
}
