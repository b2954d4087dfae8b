using System.Collections;
using UnityEngine;
using UnityCommon.Singleton;

/// <summary>
/// The tutorial's screen, shared by all steps of a set: a banner whose text types itself out, and
/// a popup. Each window reports when its tween has finished; the banner also reports when its
/// text is fully shown.
/// </summary>
public class TutorialMenu : MonoBehaviour
{
    public delegate void PopupTweenCompleteHandler(bool popupOpen);
    public delegate void BannerTweenCompleteHandler(bool bannerOpen);
    public delegate void BannerTextKeyboardHandler();

    public event PopupTweenCompleteHandler PopupTweenComplete;
    public event BannerTweenCompleteHandler BannerTweenComplete;
    public event BannerTextKeyboardHandler BannerTextComplete;

    // Parent for the steps' pointers at HUD objects.
    public GameObject hudNotificationRoot;

    public GameObject bannerWindow;
    public UILabel bannerLabel;
    public UITweener bannerTween;
    public GameObject bannerNextButton;

    public GameObject popupWindow;
    public UILabel popupLabel;
    public UITweener popupTween;

    // Speed at which the banner text types out.
    public float charactersPerSecond = 40f;

    private Game.TutorialStatic data;
    private bool bannerOpen;
    private Coroutine typing;

    public void Init(Game.TutorialStatic data)
    {
        this.data = data;
        EnableBannerNextButton(false);
    }

    public void EnableBannerNextButton(bool enable)
    {
        if (bannerNextButton != null)
        {
            bannerNextButton.SetActive(enable);
        }
    }

    public void OpenBannerWindow()
    {
        bannerOpen = true;
        bannerLabel.text = string.Empty;
        bannerWindow.SetActive(true);
        PlayTween(bannerTween, true, BannerTween_Finished);
    }

    public void CloseBannerWindow()
    {
        bannerOpen = false;
        StopTyping();
        EnableBannerNextButton(false);
        PlayTween(bannerTween, false, BannerTween_Finished);
    }

    public void OpenPopupWindow()
    {
        popupLabel.text = Localize(data != null ? data.Popup : null);
        popupWindow.SetActive(true);
        PlayTween(popupTween, true, PopupTween_Finished);
    }

    private void BannerTween_Finished()
    {
        if (bannerOpen)
        {
            StopTyping();
            typing = StartCoroutine(TypeBannerText(Localize(data != null ? data.Banner : null)));
        }
        else
        {
            bannerWindow.SetActive(false);
        }

        if (BannerTweenComplete != null)
        {
            BannerTweenComplete(bannerOpen);
        }
    }

    private void PopupTween_Finished()
    {
        if (PopupTweenComplete != null)
        {
            PopupTweenComplete(true);
        }
    }

    private IEnumerator TypeBannerText(string text)
    {
        float shown = 0f;
        while ((int)shown < text.Length)
        {
            bannerLabel.text = text.Substring(0, (int)shown);
            yield return null;
            shown += charactersPerSecond * Time.deltaTime;
        }
        bannerLabel.text = text;
        typing = null;

        if (BannerTextComplete != null)
        {
            BannerTextComplete();
        }
    }

    private void StopTyping()
    {
        if (typing != null)
        {
            StopCoroutine(typing);
            typing = null;
        }
    }

    /// <summary>
    /// Runs the window's tween forward to open it or back to close it, then calls finished; a
    /// window without a tween is done at once.
    /// </summary>
    private void PlayTween(UITweener tween, bool open, EventDelegate.Callback finished)
    {
        if (tween == null)
        {
            finished();
            return;
        }

        EventDelegate.Add(tween.onFinished, finished, true);
        if (open)
        {
            tween.PlayForward();
        }
        else
        {
            tween.PlayReverse();
        }
    }

    /// <summary>
    /// Text keys are looked up; text that is not a key shows as it is.
    /// </summary>
    private static string Localize(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(key);
        return string.IsNullOrEmpty(text) ? key : text;
    }
}
