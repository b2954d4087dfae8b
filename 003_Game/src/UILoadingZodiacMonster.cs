/*
 * Gives a world entity a loading visual that is offset to suit its footprint, plays a one-time
 * intro when loading finishes, and mirrors its sprite. Init must run first: it places the root and
 * links the sprite picker before the base setup. When an intro animator is assigned,
 * OnLoadComplete plays the intro and only then hands over to the base completion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using DG.Tweening;

public class UILoadingZodiacMonster : UILoadingEntity {

    [ShowInInspector]
    public Transform root;
    [ShowInInspector]
    public Animator introAnimator;
    [ShowInInspector]
    public GameObject animatorRoot;
    [ShowInInspector]
    public List<ParticleSystem> particleSystems;
    [ShowInInspector]
    public SpritePicker spritePicker;
    [ShowInInspector]
    public AudioClip meteorSfx;

    public override void Init(Game.EntityStatic entityStatic) {
        spritePicker.targetEntity = this;
        Game.WorldEntityStatic wes = entityStatic as Game.WorldEntityStatic;

        const int minWidth = 2;
        // The width is read for the current island, so the same entity can have a different
        // footprint on different islands.
        int width = wes.getWidth(getCurrentIslandId());

        // Widths up to 2 get only the 0.1 base offset. Each extra cell adds half a unit on both X
        // and Z: width 4 gives 0.1 + 2 * 0.5 = 1.1.
        float gridOffset = 0.1f + Mathf.Max(width - minWidth, 0) * 0.5f;
        root.localPosition = new Vector3(gridOffset, 0, gridOffset);

        // The offset is applied before the base setup runs.
        base.Init( entityStatic );
    }

    protected override IEnumerator OnLoadComplete(
        System.Action<GameObject> onLoad, GameObject result)
    {
        if (introAnimator != null) {
            // The intro root moves under the grid chunk and sits one unit above this entity.
            animatorRoot.transform.parent = GridObj.GridChunk.transform;
            animatorRoot.transform.position = transform.position + Vector3.up;
           
            SpriteRenderer portalSprite = spritePicker.GetComponent<SpriteRenderer>();
            portalSprite.sortingLayerName = DEFAULT_SORTING_LAYER;
            portalSprite.sortingOrder = GetAnimSortOrder();
            for (int i = 0; i < particleSystems.Count; i++) {
                // Particles sort one step above the portal sprite, so they draw on top of it.
                particleSystems[i].GetComponent<ParticleSystemRenderer>().sortingOrder = GetAnimSortOrder() + 1;
            }

            introAnimator.SetTrigger( "PlayIntro" );
            AudioManager.PlaySound( meteorSfx, AudioManager.SoundContext.ANY );
            Camera.main.GetComponent<CameraScroller>().Shake(20, new Vector3(0.035f, 0.035f, 0), 5, Ease.InQuad);

            // This polls layer 0 once per frame until the animator reaches the "IntroComplete"
            // state.
            while ( !introAnimator.GetCurrentAnimatorStateInfo(0).IsName("IntroComplete") ) {
                yield return null;
            }

            // The trigger is cleared so the intro does not fire again. A second, stronger shake
            // follows.
            introAnimator.ResetTrigger( "PlayIntro" );
            Camera.main.GetComponent<CameraScroller>().Shake(2, new Vector3(1.5f, 1.5f, 0), 8, Ease.Unset);

            ParticleExpiration pe = animatorRoot.AddComponent<ParticleExpiration>();
            pe.particleSystem = animatorRoot.GetComponentInChildren<ParticleSystem>();
            // The intro root gets an expiration component that watches the first particle system
            // found among its children, using that system's lifetime.
            pe.expirationType = ParticleExpiration.ExpirationType.SystemLife;
        }

        yield return base.OnLoadComplete( onLoad, result );
    }

    public override void UpdateAnimFlip()
    {
        if(spritePicker != null)
        {
            // While the entity is being dragged, or has no instance item, its local flip is used.
            // Otherwise the instance item's stored flip wins.
            bool flip = Draggable || InstanceItem == null ? getLocalFlip() : InstanceItem.getFlip();
            spritePicker.transform.localScale = new Vector3(flip ? -1 : 1, 1, 1);
        }
    }
}
