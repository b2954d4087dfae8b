using System.Collections;
using UnityEngine;
using UnityCommon.Singleton;

/// <summary>
/// The tutorial's screen, shared by all steps of a set: a banner whose text types itself out and
/// that closes with its next button, and a popup that closes with its OK button. Each window
/// reports when its open or close tween has finished; the banner also reports when its text is
/// fully shown.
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
    private bool popupOpen;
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

    /// <summary>
    /// Next button of the banner.
    /// </summary>
    public void BannerNextPressed()
    {
        CloseBannerWindow();
    }

    public void OpenPopupWindow()
    {
        popupOpen = true;
        popupLabel.text = Localize(data != null ? data.Popup : null);
        popupWindow.SetActive(true);
        PlayTween(popupTween, true, PopupTween_Finished);
    }

    public void ClosePopupWindow()
    {
        popupOpen = false;
        PlayTween(popupTween, false, PopupTween_Finished);
    }

    /// <summary>
    /// OK button of the popup.
    /// </summary>
    public void PopupOkPressed()
    {
        ClosePopupWindow();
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
        if (!popupOpen)
        {
            popupWindow.SetActive(false);
        }

        if (PopupTweenComplete != null)
        {
            PopupTweenComplete(popupOpen);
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
