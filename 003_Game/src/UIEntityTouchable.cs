/*
 * Gives an entity its touch feedback. On selection it swaps the renderers' materials for copies
 * using the select shader, whose fade pulses, and plays a punch-scale poke. While the entity is
 * moving it uses copies with the moving shader. Selected and Moving share one saved set of
 * original materials and restore them when switched off. Animation changes clear both overlays
 * first and reapply them afterwards. Flags set before Start has gathered renderers are recorded
 * and applied on the next assignment.
 */
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityCommon.Anim2D;

public class UIEntityTouchable : MonoBehaviour
{
    protected UIGameEntity ent;
    /// <summary>
    /// The running poke coroutine and its tween; OnSelect kills both before starting a new poke.
    /// </summary>
    protected Coroutine curAnimCo;
    protected Tween curTwin;

    private AnimRenderer2D animRenderer;

    protected Renderer[] renderer_;
    /// <summary>
    /// The renderers' materials as captured before any override, indexed by renderer then by slot.
    /// It stays null while neither overlay is active.
    /// </summary>
    private Material[][] originalMaterials;
    /// <summary>
    /// The per-select or per-move material copies, destroyed when the overlay is removed or the
    /// component is destroyed.
    /// </summary>
    private Material[][] overrideMaterials;

    public Shader selectShader;
    public Shader movingShader;

    /// <summary>
    /// With renderer_ still null the value is only stored. The processed flag then lets the next
    /// assignment apply it even if the value matches.
    /// </summary>
    [ShowInInspector]
    public bool Selected
    {
        get { return selected; }
        set
        {
            if (renderer_ == null)
            {
                // We're not fully initialized yet
                // Just set the flag and we'll use it
                // when we're fully initialized
                selected = value;
                selectedProcessed = false;
                return;
            }

            if (value && (selected == false || !selectedProcessed))
            {
                // Originals are captured only when none are saved, so a second overlay reuses the
                // true originals instead of saving the first overlay's copies.
                if (originalMaterials == null)
                {
                    originalMaterials = new Material[renderer_.Length][];
                }
                overrideMaterials = new Material[renderer_.Length][];

                for (var i = 0; i < renderer_.Length; i++)
                {
                    // Can't mess with particles
                    if (renderer_[i] is ParticleSystemRenderer)
                    {
                        continue;
                    }

                    // Sprite renderers are left untouched
                    if (renderer_[i] is SpriteRenderer)
                    {
                        continue;
                    }

                    if (originalMaterials[i] == null)
                    {
                        originalMaterials[i] = renderer_[i].sharedMaterials;
                    }
                    overrideMaterials[i] = new Material[originalMaterials[i].Length];
                    for (var j = 0; j < originalMaterials[i].Length; j++)
                    {
                        if (originalMaterials[i][j] == null)
                        {
                            continue;
                        }
                        // Each slot gets its own material copy, so the shader swap and fade don't
                        // change the shared original asset.
                        overrideMaterials[i][j] = new Material(originalMaterials[i][j]);
                        overrideMaterials[i][j].shader = selectShader;
                        overrideMaterials[i][j].SetFloat("_Fade", GetFade());
                    }
                    if (overrideMaterials[i] != null)
                    {
                        renderer_[i].sharedMaterials = overrideMaterials[i];
                    }
                }
            }
            else if (value == false && (selected == true || !selectedProcessed))
            {
                // Particle and sprite renderers are skipped here as they were when applying, and
                // the saved originals are cleared afterwards so the next overlay captures fresh
                // ones.
                if (originalMaterials != null)
                {
                    for (var i = 0; i < renderer_.Length; i++)
                    {
                        // Can't mess with particles
                        if (renderer_[i] is ParticleSystemRenderer)
                        {
                            continue;
                        }

                        // Sprite renderers are left untouched
                        if (renderer_[i] is SpriteRenderer)
                        {
                            continue;
                        }

                        for (var j = 0; overrideMaterials[i] != null && j < overrideMaterials[i].Length; j++)
                        {
                            Destroy(overrideMaterials[i][j]);
                        }

                        if (originalMaterials[i] != null)
                        {
                            renderer_[i].sharedMaterials = originalMaterials[i];
                        }
                    }
                }

                originalMaterials = null;
            }
            selected = value;
            selectedProcessed = true;
        }
    }

    float GetFade()
    {
        // Pulses between 0.75 and 1.5: the sine maps to 0..1 and then to 0.75..1.5, with a period
        // of about 1.57 seconds. When the sine is 0 the fade is 1.125.
        return (Mathf.Sin(Time.fixedTime % (Mathf.PI*2) * 4)+1)*.5f*.75f+.75f;
    }

    public void UpdateFade()
    {
        // The fade is pushed into whatever materials the renderers currently hold, so calls while
        // an overlay is active animate the pulse.
        if (selected || moving)
        {
            for (var i = 0; i < renderer_.Length; i++)
            {
                if(renderer_[i] == null)
                {
                    continue;
                }
                for (var j = 0; j < renderer_[i].sharedMaterials.Length; j++)
                {
                    if (renderer_[i].sharedMaterials[j] == null)
                    {
                        continue;
                    }
                    renderer_[i].sharedMaterials[j].SetFloat("_Fade", GetFade());
                }
            }
        }
    }

    [ShowInInspector]
    public bool Moving
    {
        get { return moving; }
        set
        {
            if(renderer_ == null)
            {
                // We're not fully initialized yet
                // Just set the flag and we'll use it
                // when we're fully initialized
                moving = value;
                movingProcessed = false;
                return;
            }

            if (value && (moving == false || !movingProcessed))
            {
                if (originalMaterials == null)
                {
                    originalMaterials = new Material[renderer_.Length][];
                }
                overrideMaterials = new Material[renderer_.Length][];

                // Unlike selection, the moving overlay also replaces SpriteRenderer materials;
                // only particle renderers are skipped.
                for (var i = 0; i < renderer_.Length; i++)
                {
                    // Can't mess with particles
                    if (renderer_[i] is ParticleSystemRenderer)
                    {
                        continue;
                    }
          
                    if(originalMaterials[i] == null)
                    {
                        originalMaterials[i] = renderer_[i].sharedMaterials;
                    }
                    overrideMaterials[i] = new Material[originalMaterials[i].Length];
                    for(var j = 0; j < originalMaterials[i].Length; j++)
                    {
                        if (originalMaterials[i][j] == null)
                        {
                            continue;
                        }
                        overrideMaterials[i][j] = new Material(originalMaterials[i][j]);
                        overrideMaterials[i][j].shader = movingShader;
                        // The current time is passed so the moving shader can measure its effect
                        // from the moment movement started.
                        overrideMaterials[i][j].SetFloat("_TimeOffset", Time.time);
                    }
                    if (overrideMaterials[i] != null)
                    {
                        renderer_[i].sharedMaterials = overrideMaterials[i];
                    }
                }
            }
            else if (value == false && (moving == true || !movingProcessed))
            {
                if (originalMaterials != null)
                {
                    for (var i = 0; i < renderer_.Length; i++)
                    {
                        // Can't mess with particles
                        if (renderer_[i] is ParticleSystemRenderer)
                        {
                            continue;
                        }
                        
                        for (var j = 0; overrideMaterials[i] != null && j < overrideMaterials[i].Length; j++)
                        {
                            Destroy(overrideMaterials[i][j]);
                        }
                        if(originalMaterials[i] != null)
                        {
                            renderer_[i].sharedMaterials = originalMaterials[i];
                        }
                    }
                }

                originalMaterials = null;
            }
            moving = value;
            movingProcessed = true;
        }
    }

    /// <summary>
    /// renderer_ is assigned last, so Selected and Moving only record their values until renderers
    /// are known.
    /// </summary>
    protected virtual void Start()
    {
        ent = GetUIGameEntity();
        SubscribeToSelectionDelegates();

        if (selectShader == null)
        {
            selectShader = Shader.Find("Anim2D/Normal+Alpha Selected");
        }

        if (movingShader == null)
        {
            movingShader = Shader.Find("Anim2D/Normal+Alpha Moving");
        }

        animRenderer = GetComponentInChildren<AnimRenderer2D>();

        if (animRenderer != null)
        {
            animRenderer.OnBeforeAnimChange += OnBeforeAnimChange;
            animRenderer.OnAfterAnimChange += OnAfterAnimChange;
        }
        else
        {
            Debug.LogWarning("No AnimRenderer on " + name);
        }

        renderer_ = GetRenderers();
    }

    protected virtual void SubscribeToSelectionDelegates()
    {
        ent.onSelectEvent += OnSelect;
        ent.onDeselectEvent += OnDeselect;
        ent.onStartMovingEvent += OnStartMoving;
        ent.onStopMovingEvent += OnStopMoving;
    }

    protected virtual void UnsubscribeFromSelectionDelegates()
    {
        if(ent == null)
        {
            return;
        }

        ent.onSelectEvent -= OnSelect;
        ent.onDeselectEvent -= OnDeselect;
        ent.onStartMovingEvent -= OnStartMoving;
        ent.onStopMovingEvent -= OnStopMoving;
    }

    /// <summary>
    /// The entity is looked for on this object first, then on its parents. If none is found this
    /// component destroys itself and null is returned.
    /// </summary>
    protected UIGameEntity GetUIGameEntity()
    {
        var _ent = GetComponent<UIGameEntity>();

        if (_ent == null)
        {
            _ent = GetComponentInParent<UIGameEntity>();
            if (_ent == null)
            {
                Debug.LogError("UIEntityTouchable requires a UIEntity");
                Destroy(this);
            }
        }

        return _ent;
    }

    /// <summary>
    /// Virtual so subclasses can limit which renderers get the overlays; by default every child
    /// renderer is included.
    /// </summary>
    protected virtual Renderer[] GetRenderers()
    {
        return GetComponentsInChildren<Renderer>();
    }

    /// <summary>
    /// Only the animation-change handlers are removed here; entity event subscriptions are removed
    /// in OnDestroy.
    /// </summary>
    protected virtual void OnDisable()
    {
        if(animRenderer != null)
        {
            animRenderer.OnBeforeAnimChange -= OnBeforeAnimChange;
            animRenderer.OnAfterAnimChange -= OnAfterAnimChange;
        }
    }

    protected virtual void OnSelect()
    {
        Selected = true;

        if (curAnimCo != null)
        {
            curTwin.Kill();
            StopCoroutine(curAnimCo);
            curAnimCo = null;
        }
        curAnimCo = StartCoroutine(DoPokeAnim());
    }

    protected virtual void OnDeselect()
    {
        Selected = false;
    }

    protected virtual void OnStartMoving()
    {
        Moving = true;
    }

    protected virtual void OnStopMoving()
    {
        Moving = false;
    }

    /// <summary>
    /// Override copies still held at destruction are destroyed here, since they were created by
    /// this component.
    /// </summary>
    protected virtual void OnDestroy()
    {
        UnsubscribeFromSelectionDelegates();
        for (var i = 0; overrideMaterials != null && i < overrideMaterials.Length; i++)
        {
            for (var j = 0; overrideMaterials[i] != null && j < overrideMaterials[i].Length; j++)
            {
                Destroy(overrideMaterials[i][j]);
            }
        }
    }

    protected virtual IEnumerator DoPokeAnim()
    {
        var elasticity = .8f;
        var vibrato = 8;
        var duration = .6f;
        var direction = new Vector3(.065f, -.1f);

        // The extra scale is reset before punching, so an interrupted poke never leaves the entity
        // off its base scale.
        ent.VisualExtraScale = new Vector3(1, 1, 1);

        // The setter reapplies the animation scale on each tween step, so the punch shows right
        // away.
        curTwin = DOTween.Punch(() => { return ent.VisualExtraScale; }, x => { ent.VisualExtraScale = x; ent.UpdateAnimScale(); }, direction, duration, vibrato, elasticity);

        yield return curTwin.WaitForCompletion();
    }


    /// <summary>
    /// Holds the overlay flags across an animation change; isSet keeps OnAfterAnimChange from
    /// acting without a matching OnBeforeAnimChange.
    /// </summary>
    private struct PreviousAnimState
    {
        public bool isSet;
        public bool wasSelected;
        public bool wasMoving;
    }

    private PreviousAnimState previousAnimState;

    private bool selected;
    /// <summary>
    /// False while a value set before initialization is still waiting to be applied to the
    /// materials.
    /// </summary>
    private bool selectedProcessed;

    private bool moving;
    private bool movingProcessed;

    private void OnBeforeAnimChange(AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata)
    {
        previousAnimState.isSet = true;
        previousAnimState.wasSelected = selected;
        previousAnimState.wasMoving = moving;
        // Both overlays are removed before the animation switches, so the renderers get their
        // original materials back first.
        Selected = false;
        Moving = false;
    }

    private void OnAfterAnimChange(AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata)
    {
        if (!previousAnimState.isSet)
        {
            return;
        }

        // The saved flags are applied again, and because the originals were cleared, the materials
        // are recaptured from the renderers as they are after the change.
        Selected = previousAnimState.wasSelected;
        Moving = previousAnimState.wasMoving;

        previousAnimState.isSet = false;
    }

}
