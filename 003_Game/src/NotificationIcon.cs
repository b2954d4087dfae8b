/*
 * Shows a sprite icon tied to a game entity. The icon copies the entity's horizontal flip, fades
 * its alpha in or out over 0.3 seconds, and can be gated by a named notification preference. Init
 * must run before OnDestroy, because it stores the entity that OnDestroy unsubscribes from; Init
 * hooks the entity's flip event and the player's notification-preference update event, and
 * OnDestroy removes both handlers. When a preference update arrives for this icon's key, the
 * virtual UpdateStatus hook runs, and it can call ToggleEnabled to decide whether to show. Alpha,
 * order and flip are handled on spriteRenderer, while SetSprite swaps sprites on
 * alphaSpriteRenderer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;

public class NotificationIcon : MonoBehaviour
{
    [ShowInInspector]
    public SpriteRenderer spriteRenderer;

    [ShowInInspector]
    public AlphaSpriteRenderer alphaSpriteRenderer;

    [ShowInInspector]
    public AlphaSprite alphaSprite;

    [ShowInInspector]
    public Shader Anim2DNormalAlpha;

    [ShowInInspector]
    public bool toggledByNotificationPref = false;

    /// <summary>
    /// The inspector shows this key only while UseToggle returns true, and offers the choices
    /// returned by GetKeys.
    /// </summary>
    [ShowIf("UseToggle")]
    [ValueDropdown("GetKeys")]
    [ShowInInspector]
    public string notificationKey;

    protected Coroutine fadeCo;

    protected UIGameEntity entity;

    public float GetAlpha()
    {
        return spriteRenderer.color.a;
    }

    void Awake()
    {
        // If nothing was assigned in the inspector, this uses the first matching renderer on this
        // object or its children.
        if(spriteRenderer == null)
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        if(alphaSpriteRenderer == null)
        {
            alphaSpriteRenderer = GetComponentInChildren<AlphaSpriteRenderer>();
        }
    }

    private bool UseToggle()
    {
        return toggledByNotificationPref;
    }

    private string[] GetKeys()
    {
        return Options.PlayerOptions.NotificationPreferences.GetKeys();

    }

    protected virtual void SetSprite(AlphaSprite sprite)
    {
        alphaSpriteRenderer.sprite = sprite;
    }

    public virtual void Init(UIGameEntity entity)
    {
        this.entity = entity;
        entity.onEntityFlipped += onEntityFlipped;

        Game.GameServerState.Instance.getPlayerOptions().GetNotificationPreferences().OnNotificationPrefsUpdated += NotificationIcon_OnNotificationPrefsUpdated;
    }

    public void SetOrder(int orderInLayer)
    {
        spriteRenderer.sortingOrder = orderInLayer;
    }

    public void SetAlpha(float alpha)
    {
        Color col = spriteRenderer.color;
        col.a = alpha;
        spriteRenderer.color = col;
    }

    public void FadeIn()
    {
        // Stopping the running fade first means only one coroutine writes alpha at a time; the new
        // fade starts from whatever alpha is current.
        if(fadeCo != null)
        {
            StopCoroutine(fadeCo);
        }

        fadeCo = StartCoroutine(FadeNotificationCo(true));
    }

    public void FadeOut()
    {
        if (fadeCo != null)
        {
            StopCoroutine(fadeCo);
        }

        fadeCo = StartCoroutine(FadeNotificationCo(false));
    }

    IEnumerator FadeNotificationCo(bool fadeIn)
    {
        float alpha = GetAlpha();
        

        float t = 0;
        while (t < 0.3f)
        {
            t += Time.deltaTime;

            // SmoothStep clamps its factor to 0..1, so the last frame lands on the target even
            // when t passes 0.3. For example, fading in from 0.4, at t = 0.15 the factor is 0.5
            // and the alpha is 0.7.
            float newAlpha = Mathf.SmoothStep(alpha, fadeIn ? 1.0f : 0.0f, t / 0.3f);
            SetAlpha(newAlpha);

            yield return null;
        }

        yield return null;
    }

    void onEntityFlipped(UIGameEntity entity)
    {
        spriteRenderer.flipX = entity.getLocalFlip();
    }

    public virtual void OnDestroy()
    {
        entity.onEntityFlipped -= onEntityFlipped;

        // Player options are checked before unsubscribing because they may be null during
        // teardown.
        if (Game.GameServerState.Instance.getPlayerOptions() != null)
        {
            Game.GameServerState.Instance.getPlayerOptions().GetNotificationPreferences().OnNotificationPrefsUpdated -= NotificationIcon_OnNotificationPrefsUpdated;
        }
    }

    protected bool ToggleEnabled()
    {
        // Returns true when the icon is not gated by a preference, or when the preference stored
        // under notificationKey is on.
        return toggledByNotificationPref == false || Game.GameServerState.Instance.getPlayerOptions().GetNotificationPreferences().GetPref(notificationKey);
    }

    protected virtual void UpdateStatus()
    {

    }

    protected virtual void NotificationIcon_OnNotificationPrefsUpdated(string key, bool enabled)
    {
        // Reacts only when preference gating is on and the update is for this icon's own key.
        if(toggledByNotificationPref && key == notificationKey)
        {
            UpdateStatus();
        }
    }

}
