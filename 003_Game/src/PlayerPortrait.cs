using System;
using UnityEngine;
using UnityCommon.Singleton;
using DLC;

/// <summary>
/// Shows either a static portrait texture or a Facebook picture; iconType decides which texture
/// UpdateIcon uses.
/// </summary>
public class PlayerPortrait : MonoBehaviour
{
    public class PortraitLoadedArgs : EventArgs
    {
        public PlayerPortrait portrait;
    }

    public delegate void PortraitLoadedDelegate(PortraitLoadedArgs args);
    public event PortraitLoadedDelegate PortraitLoaded;

    private enum IconType
    {
        PORTRAIT,
        FACEBOOK
    }

    private IconType iconType;

    public UITexture Icon;
    public UITexture Frame;

    public Game.PortraitStatic DefaultPortrait;
    public Game.PortraitStatic FacebookPortrait;

    /// <summary>
    /// This is now usaable for the PortraitSelectMenu, as it uses the original way to load textures.
    /// </summary>
    public Texture2D portraitTex;
    /// <summary>
    /// This may not be usable for PortraitSelectMenu, as it could cause memory leaks otherwise.
    /// </summary>
    private Texture2D facebookTex;

    public Color color { get { return Icon.color; } set { Icon.color = value; Frame.color = value; } }

    void Awake()
    {
        iconType = IconType.PORTRAIT;
        Frame.enabled = false;
    }

    /// <summary>
    /// Calls when this PlayerPortrait loads a texture.
    /// Supports direct texture assigning and Facebook pictures.
    /// </summary>
    private void UpdateIcon()
    {
        // A texture that has not arrived yet leaves the icon unchanged and raises no
        // PortraitLoaded.
        if (iconType == IconType.PORTRAIT)
        {
            if (portraitTex == null)
            {
                return;
            }

            Icon.mainTexture = portraitTex;
            Frame.enabled = false;
            Icon.transform.localScale = Vector3.one;

            if (PortraitLoaded != null)
                PortraitLoaded(new PortraitLoadedArgs() { portrait = this });
        }
        else
        {
            if(facebookTex == null)
            {
                return;
            }

            Icon.mainTexture = facebookTex;
            Frame.enabled = true;
            // The Facebook picture is drawn at 87% scale with the frame shown around it; static
            // portraits use full scale and no frame.
            Icon.transform.localScale = new Vector3(0.87f, 0.87f, 0.87f);

            if (PortraitLoaded != null)
                PortraitLoaded(new PortraitLoadedArgs() { portrait = this });
        }
    }

    /// <summary>
    /// Set a PlayerPortrait based on the portrait database ID.
    /// </summary>
    /// <param name="dbid"></param>
    public void SetPortrait(int dbid)
    {
        // The Facebook portrait id loads the player's own Facebook picture, and only when logged
        // in; otherwise the icon is left unchanged.
        if (dbid == FacebookPortrait.getDatabaseID())
        {
            if (SOLVEDEXFacebook.isLoggedIn())
                SetFacebook(SOLVEDEXFacebook.uid());
            return;
        }

        iconType = IconType.PORTRAIT;
        Game.PortraitStatic portraitStatic = Game.GameServerState.Instance.getStaticData().portrait(dbid);
        if (portraitStatic != null)
        {
            var request = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(portraitStatic.Image);
            request.ManagedWait(this,
                (objRef, o) =>
                {
                    // The load may finish after this component is destroyed; Unity's overloaded ==
                    // then compares equal to null.
                    if (null == this) return;
                    portraitTex = o as Texture2D;
                    UpdateIcon();
                });
        }
    }
    /// <summary>
    /// Set the PlayerPortrait based on the Facebook ID.
    /// Requires the user to be logged in.
    /// </summary>
    /// <param name="fbid"></param>
    public void SetFacebook(string fbid)
    {
        // The type is set before the request so a picture arriving later is drawn as a Facebook
        // icon.
        iconType = IconType.FACEBOOK;

        SOLVEDEXFacebook.setUserPicture(fbid, LoadFacebookSprite);
    }

    public void SetImage(Texture2D texture)
    {
        portraitTex = texture;
        UpdateIcon();
    }

    /// <summary>
    /// Optimized image setting. This assumes the string is either in the format fb:<facebook_id> or db:<database_id>.
    /// This can be used for friends or users, for example.
    /// </summary>
    /// <param name="image"></param>
    public void SetImage(string image)
    {
        // Strings without an "fb:" or "db:" prefix, or with a non-numeric database id, are
        // ignored. Replace removes every occurrence, not just the prefix; "db:12" gives 12.
        if (string.IsNullOrEmpty(image))
            return;

        if (image.StartsWith("fb:"))
        {
            string fbid = image.Replace("fb:", string.Empty);
            SetFacebook(fbid);
        }
        else if (image.StartsWith("db:"))
        {
            int dbid = 0;
            if (int.TryParse(image.Replace("db:", string.Empty), out dbid))
                SetPortrait(dbid);
        }
    }

    /// <summary>
    /// Callback for the Facebook texture if this is a Facebook portrait.
    /// </summary>
    /// <param name="tex"></param>
    private void LoadFacebookSprite(Texture2D tex)
    {
        // The Facebook callback may arrive after this component was destroyed.
        if (this == null)
            return;
        
        if (tex == null)
            return;

        facebookTex = tex;
        UpdateIcon();
    }
}
