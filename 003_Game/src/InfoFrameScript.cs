/*
 * Floating info frame that follows the first touch every frame and destroys its own GameObject as
 * soon as that touch ends.
 */
using UnityEngine;

public class InfoFrameScript : MonoBehaviour {
    public TextAsset panelDefinitions_;

    const float BUFFER_PERCENT = 0.2f;

    UIWidget widget_;

    void Start () {
        ReadDefinitions();
        UpdatePosition();
    }

    void Awake() {
        widget_ = GetComponent<UIWidget>();
    }

    void Update () {
        UpdatePosition();
    }

    void ReadDefinitions() {

    }

    /// <summary>
    /// Places the frame to the left of and above the touch: with a widget 100 units wide, the
    /// centre moves 50 + 20 = 70 to the left. It is then clamped so the whole widget stays on
    /// screen before the UI camera converts it to world space.
    /// </summary>
    public void UpdatePosition() {
        if(InputManager.IsTouchDown(0)) {
            Vector2 pos = InputManager.GetTouchDown(0);
            pos.x -= (widget_.width / 2f) + (widget_.width * BUFFER_PERCENT);
            pos.y += (widget_.height / 2f);
            pos.x = Mathf.Clamp(pos.x, widget_.width / 2f, Screen.width - (widget_.width / 2f));
            pos.y = Mathf.Clamp(pos.y, widget_.height / 2f, Screen.height - (widget_.height / 2f));

            Vector3 worldPos = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0));

            gameObject.transform.position = new Vector3(worldPos.x, worldPos.y, worldPos.z);

            // Show if hidden
            if(widget_.alpha < 1.0)
                SetVisible(true);
        }
        else {
            NGUITools.Destroy(gameObject);
        }
    }

    public void Init(GameObject[] infoStats) {

    }

    public void SetVisible(bool visible) {
        if(visible)
            widget_.alpha = 1;
        else
            widget_.alpha = 0;
    }
}
