/*
 * Lets the player change the main camera's field of view with a slider, then confirm or cancel
 * through the HUD context bar. Start reads the allowed range from the camera's CameraScroller and
 * places the slider at the current view. Each slider change updates the label and the camera
 * straight away. Show queues the confirm/cancel context and subscribes to its clicks. The click
 * handler reverts on cancel, saves the value to the player options, unsubscribes and pops the
 * menu.
 */
using UnityEngine;
using Game;
using UnityCommon.Singleton;

public class AdjustFOVMenuScript : MenuScript {
    public UISlider slider;
    public UILabel fovLabel;
    public ContextStatic confirmationContext;
    public ContextButtonStatic confirmBtn;
    public ContextButtonStatic cancelBtn;

    private CameraScroller cameraScroller;
    private float initialFOV;

    protected override void Start()
    {
        cameraScroller = Camera.main.GetComponent<CameraScroller>();
        slider.numberOfSteps = (int)(cameraScroller.maxFov - cameraScroller.minFov);
        // Kept so cancel can return to the view from before the menu opened.
        initialFOV = Camera.main.fieldOfView;
        int v = (int)initialFOV;
        UpdateFOVLabel(v);
        // The slider runs reversed: 0 is maxFov and 1 is minFov. With min 30, max 90 and FOV 60,
        // the value is (60-90)/(30-90)=0.5.
        slider.value = (v - cameraScroller.maxFov) / (cameraScroller.minFov - cameraScroller.maxFov);
    }

    private void ContextBar_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        float fieldOfView = cameraScroller.GetComponent<Camera>().fieldOfView;
        if (args.button == cancelBtn)
        {
            cameraScroller.FOVTo(initialFOV);
            fieldOfView = initialFOV;
        }

        // Runs for both buttons. Cancel saves the view it started with: the camera is still
        // tweening back to it.
        GameServerState.Instance.getPlayerOptions().SetFieldOfView((int)fieldOfView);
        // Show subscribes on every open, so the handler must come off here or clicks would run it
        // more than once.
        UIManager.Instance.hud.contextbar_.ContextButtonClicked -= ContextBar_ContextButtonClicked;
        UIManager.Instance.hud.contextbar_.QueueContext(gameObject, null, UIManager.Instance.hud.contextbar_.defaultContext);
        UIManager.Instance.PopMenu();
    }

    private void UpdateFOVLabel(int fieldOfView)
    {
        fovLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_FIELD_OF_VIEW") + ": " + fieldOfView.ToString();
    }

    public void ValueChanged()
    {
        // Inverse of the mapping in Start: 0.5 with min 30 and max 90 gives 60, truncated to a
        // whole degree.
        int value = (int) ((cameraScroller.minFov - cameraScroller.maxFov) * slider.value + cameraScroller.maxFov);
        UpdateFOVLabel(value);
        Camera.main.GetComponent<CameraScroller>().SetFOV(value);
    }

    public override void Show()
    {
        base.Show();
        UIManager.Instance.hud.contextbar_.QueueContext(gameObject, null, confirmationContext);
        UIManager.Instance.hud.contextbar_.ContextButtonClicked += ContextBar_ContextButtonClicked;
    }

    public override void Pop()
    {
        base.Pop();
        this.TransitionComplete();
    }
}
