/*
 * Shows a native ad as a newspaper tile. Init stores the ad, starts a coroutine that loads a local
 * image file and fills the text labels, and links the button drag handlers to a scroll view.
 * Clicks are reported to the ad object, and the sponsored button opens an external page.
 */
using Game;
using Game.Shared.Command;
using Market;
using UnityCommon;
using UnityEngine;

public class NewspaperEntryNativeAd : MonoBehaviour
{

    public UI2DSprite itemSprite;
    public UI2DSprite entryBacking;
    public UILabel itemName;
    public UILabel itemDescription;
    public UILabel callToActionLabel;

    public GameObject sponsoredButton;

    private ads.NativeAd nativeAd;

    public void Init(ads.NativeAd nativeAd)
    {
        this.nativeAd = nativeAd;
        StartCoroutine(DisplayAdData());

        // Both drag handlers get the UIScrollView on this same object, which is null if none is
        // attached.
        sponsoredButton.GetComponent<UIDragScrollView>().scrollView = this.gameObject.GetComponent<UIScrollView>();
        callToActionLabel.parent.gameObject.GetComponent<UIDragScrollView>().scrollView = this.gameObject.GetComponent<UIScrollView>();
    }

    private System.Collections.IEnumerator DisplayAdData()
    {
        string iconPath = nativeAd.iconImagePath;
        string mainImagePath = nativeAd.mainImagePath;

        // The main image is preferred; the icon is used only when the main path is null or empty.
        // With neither, the sprite is left unchanged.
        WWW www = null;
        if (!string.IsNullOrEmpty(mainImagePath))
        {
            www = new WWW("file://" + mainImagePath);
        }
        else if (!string.IsNullOrEmpty(iconPath))
        {
            www = new WWW("file://" + iconPath);
        }
        if (www != null)
        {
            // Waits for the file to load; the sprite spans the whole texture with its pivot at the
            // bottom-left corner.
            yield return www;
            Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            itemSprite.sprite2D = sprite;
        }

        itemName.text = DecodeHtmlChars(nativeAd.title);
        itemDescription.text = DecodeHtmlChars(nativeAd.description);
        callToActionLabel.text = DecodeHtmlChars(nativeAd.action);
    }


    public void OnClick()
    {
        nativeAd.reportClick();
    }

    public void SponsoredClick()
    {
        string url = @"https://m.facebook.com/ads/ad_choices";
        Application.OpenURL(url);
    }

    /// <summary>
    /// Splits on "&amp;#x" and decodes the hex text up to the next ';'. Example: "It&amp;#x27;s"
    /// splits into "It" and "27;s", 0x27 becomes an apostrophe, and the result is "It's". If the
    /// hex does not parse, the part is kept but the "&amp;#x" removed by the split is not put back.
    /// </summary>
    private string DecodeHtmlChars(string source)
    {
        string[] parts = source.Split(new string[] { "&#x" }, System.StringSplitOptions.None);

        for (int i = 1; i < parts.Length; i++)
        {
            int charEnd = parts[i].IndexOf(';');
            string toDecode = parts[i].Substring(0, charEnd);

            try
            {
                int unicode = System.Convert.ToInt32(toDecode, 16);
                parts[i] = ((char)unicode) + parts[i].Substring(charEnd + 1);
            }
            catch
            {
            }
        }

        return string.Join(string.Empty, parts);
    }
}
