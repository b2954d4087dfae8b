/*
 * Runs one button in a context bar. The bar calls Init, which sets the icon, the Lua function name
 * and the localized label, then instantiates the attachment prefabs as children and initializes
 * each with the bar and this button. A click passes the button's static data to the parent bar and
 * then plays its sound, unless the button is disabled. Update keeps the BoxCollider in step with
 * widget visibility and the button's own enabled flag, and the Android back handler reuses
 * OnClick.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UnityCommon.Singleton;

using Game;

/**
 *	Script to be attached to a context button in the context bar.
 */
public class ContextBarButtonScript : MonoBehaviour, IAndroidBackHandleable {

    public UI2DSprite backingSprite_;
    public UI2DSprite topSprite_;
    public UI2DSprite fillSprite_;
    public UILabel label;
    public Transform attachmentAnchor;

    private string function;
    private ContextBarScript parent_;
    private ContextButtonStatic buttonStatic;

    // Initialized when buttons are created from ContextBarScript(s).
    private List<ContextButtonAttachment> attachments;

    /// <summary>
    /// SetEnabled, OnClick and Update use this field, not the inherited Behaviour.enabled.
    /// </summary>
    private bool enabled = true;


    #region Properties
    public ContextButtonStatic ButtonStatic {
        get { return buttonStatic; }
    }

    public bool Enabled {
        get { return enabled; }
    }

    public List<ContextButtonAttachment> Attachments {
        get { return attachments; }
    }
    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// Call this before OnClick or CleanupAttachments, because it sets parent_, buttonStatic and
    /// the attachments list.
    /// </summary>
    public void Init(ContextBarScript parent, ContextButtonStatic buttonStatic) {
        parent_ = parent;

        topSprite_.sprite2D = buttonStatic.Icon;

        function = buttonStatic.LuaFunction;
        this.buttonStatic = buttonStatic;
        attachments = new List<ContextButtonAttachment>();


        if (parent.showLabels) {
            label.gameObject.SetActive(true);
            // The label is a localization key, shown upper-cased.
            label.text = SOLVEDEXLocalization.Instance.getString(buttonStatic.Label).ToUpper();
        }
        else {
            label.gameObject.SetActive(false);
        }

        // Create Attachments
        foreach (GameObject attachment in buttonStatic.Attachments) {
            // Prefabs without a ContextButtonAttachment component are not instantiated at all.
            if (attachment.GetComponent<ContextButtonAttachment>() != null) {
                GameObject attachmentObject = NGUITools.AddChild(gameObject, attachment);
                ContextButtonAttachment cba = attachmentObject.GetComponent<ContextButtonAttachment>();
                cba.Init(parent_, this);
                attachments.Add(cba);
            }
        }

    }

    void Update() {
        // An invisible widget loses its collider. The collider comes back only when the widget is
        // visible and the button is enabled. A disabled button that stays visible keeps its
        // collider, and OnClick then returns early.
        if(GetComponent<BoxCollider>().enabled && !GetComponent<UIWidget>().isVisible) {
            GetComponent<BoxCollider>().enabled = false;
        }
        else if(!GetComponent<BoxCollider>().enabled && GetComponent<UIWidget>().isVisible && enabled) {
            GetComponent<BoxCollider>().enabled = true;
        }
    }
    #endregion


    #region Public Methods 

    public ContextBarScript ContextBarScript {
        set { parent_ = value; }
    }

    public void OnClick() {
		if(!enabled) {
			return;
		}

        // The bar is notified before the click sound plays.
        parent_.ButtonPressed(buttonStatic);
		
		AudioManager.PlaySound(buttonStatic.SoundOnClick, AudioManager.SoundContext.ANY);
    }

    public void SetEnabled(bool enabled) {
        this.enabled = enabled;
        GetComponent<UIButton>().enabled = enabled;
        // All three sprites turn gray when disabled and white when enabled, and the UIButton
        // component is toggled to match.
        backingSprite_.color = fillSprite_.color = topSprite_.color = enabled ? Color.white : Color.gray;
    }

    public void CleanupAttachments() {
        for(int i = 0; i < attachments.Count; ++i) {
            // Entries that are already destroyed compare equal to null and are skipped. The list
            // is emptied afterward either way.
            if(attachments[i] != null) {
                NGUITools.Destroy(attachments[i].gameObject);
            }
        }
        attachments.Clear();
    }
    #endregion

	public void AndroidBackPressed ()
	{
		OnClick ();
	}

	public bool CanHandlePress ()
	{
		// The back press is handled only while Update leaves the collider on.
		return this.GetComponent<BoxCollider>().enabled;
	}
}
