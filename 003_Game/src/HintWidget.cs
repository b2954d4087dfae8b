/*
 * Makes a hint visible or hidden by playing its alpha and position tweens forward or in reverse
 * each time the blade menu's category changes, and shows it only for decorations. If the player
 * option says the hint was already acknowledged, Awake destroys the object at once. Otherwise it
 * starts fully transparent and listens to the menu until OnDestroy unsubscribes. SetHintSeen
 * stores the acknowledgement, then destroys the object when the alpha tween next finishes.
 */
#region

using Game;
using Game.Shared;
using UnityEngine;

#endregion

public class HintWidget : MonoBehaviour
{
    public BladeMenuScript bladeMenu;
    public TweenAlpha tweenAlpha;
    public TweenPosition tweenPosition;

    public void Show()
    {
        SetVisible(true);
    }

    public void Hide()
    {
        SetVisible(false);
    }

    public void SetHintSeen()
    {
        GameServerState.Instance.getPlayerOptions().SetDecorationHintAcknowledged(true);

        // The handler is added as one-shot, so destruction waits for the fade-out started by Hide
        // rather than happening mid-animation.
        EventDelegate.Add(tweenAlpha.onFinished, delegate { Destroy(gameObject); }, true);
    }

    private void Awake()
    {
        if (GameServerState.Instance.getPlayerOptions().DecorationHintAcknowledged)
            Destroy(gameObject);
        else
        {
            GetComponent<UIWidget>().alpha = 0;
            bladeMenu.CategoryChanged += bladeMenu_CategoryChanged;
        }
    }

    private void SetVisible(bool visible)
    {
        if (visible)
        {
            tweenAlpha.PlayForward();
            tweenPosition.PlayForward();
        }
        else
        {
            tweenAlpha.PlayReverse();
            tweenPosition.PlayReverse();
        }
    }

    private void bladeMenu_CategoryChanged()
    {
        if (bladeMenu.ActiveCategory == EntityType.DECORATION)
            Show();
        else
            Hide();
    }

    private void OnDestroy()
    {
        bladeMenu.CategoryChanged -= bladeMenu_CategoryChanged;
    }
}
