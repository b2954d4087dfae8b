/*
 * Displays an entity icon in a slot on two sprite renderers, a main one and an effect overlay that
 * share the same sprite. SetEntity picks the sprite (the egg for monsters, the small icon for
 * decorations, otherwise an asynchronous load), and SetSprite installs alpha-mask materials and
 * refreshes child SpritePickers. Pulse briefly shows the overlay through an alpha tween, and Clear
 * empties the slot. Awake caches the renderers, so it must run before the Sprite or sorting
 * setters are used.
 */
using UnityEngine;

/// <summary>
/// Represents a sprite loader for UI stats produced entities,
/// it displays an icon while idle, then on Pulse it displays an overlay
/// for a brief time before returning to it's idle state.
/// </summary>
public class ItemResultSlot : MonoBehaviour
{
	public GameObject effect;
	public TweenScale introTween;
	public TweenAlpha effectTween;
	public Shader Anim2DNormalAlpha;
	public Shader Anim2DAdditiveAlpha;

	Animator animator_;
	SpriteRenderer spriteRenderer;
	SpriteRenderer effectSpriteRenderer;
	Game.EntityStatic entity_;
	AlphaSprite sprite_;

	string sortingLayerName_;
	int effectSortOrder_;
	int sortOrder_;
	int sortIndex_;
	int orderInLayer_;

	public bool displayEffects = true;
	
	/// <summary>
	/// Starts true and is set again by SetEntity on a change and by Clear; nothing in this class
	/// resets it.
	/// </summary>
	private bool dirty_ = true;
	public bool Dirty {
		get{ return dirty_;}
		set{ dirty_ = value;}
	}
	protected AlphaSpriteLoader alphaSpriteLoader = new AlphaSpriteLoader();
	
	public Game.EntityStatic Entity{
		get{ return entity_;} 
	}
	
	public AlphaSprite Sprite {
		get { return sprite_; }
		set { 
			sprite_ = value;
			// A null sprite clears both renderers.
			spriteRenderer.sprite = sprite_ != null ? sprite_.sprite : null;
			effectSpriteRenderer.sprite = sprite_ != null ? sprite_.sprite : null; 
		}
	}
	
	public bool Full
	{
		get{ return entity_ != null;}
	}
	
	public string SortingLayerName
	{
		get { return sortingLayerName_; }
		set { 
			sortingLayerName_ = value;
			spriteRenderer.sortingLayerName = sortingLayerName_;
			effectSpriteRenderer.sortingLayerName = sortingLayerName_;
		}
	}
	
	public int EffectSortOrder
	{
		get { return effectSortOrder_; }
		set { 
			effectSortOrder_ = value;
			effectSpriteRenderer.sortingOrder = effectSortOrder_; 
		}
	}
	
	/// <summary>
	/// Writes the same renderer field as OrderInLayer, so whichever setter runs last decides the
	/// main sprite's order.
	/// </summary>
	public int SortOrder
	{
		get { return sortOrder_; }
		set { 
			sortOrder_ = value;
			spriteRenderer.sortingOrder = sortOrder_; 
		}
	}

	/// <summary>
	/// Only stored; no renderer reads it here.
	/// </summary>
	public int SortIndex
	{
		get { return sortIndex_; }
		set { 
			sortIndex_ = value; 
		}
	}

	public int OrderInLayer
	{
		get { return orderInLayer_; }
		set { 
			orderInLayer_ = value;
			// The overlay goes one above the main sprite, e.g. 10 gives 11, replacing any
			// EffectSortOrder value.
			spriteRenderer.sortingOrder = value;
			effectSpriteRenderer.sortingOrder = value + 1;
		}
	}

	public bool EffectsPlaying
	{
		get {
			return effectTween.enabled;
		}
	}
	
	// Use this for initialization
	void Awake () {
		spriteRenderer = GetComponent<SpriteRenderer>();
		effectSpriteRenderer = effect.GetComponent<SpriteRenderer>();
		// Replaces inspector-assigned tweens with the components on this object and on the effect
		// object.
		introTween = GetComponent<TweenScale>();
		effectTween = effect.GetComponent<TweenAlpha>();
		// The overlay stays hidden until Pulse enables it.
		effectSpriteRenderer.enabled = false;
	}

	public Animator getAnimator(){
		return animator_;
	}
	
	public void SetAnimation(RuntimeAnimatorController controller) {
		// The Animator and its controller are set only on the first call; later controllers are
		// not applied.
		if(animator_ == null) {
			animator_ = gameObject.AddComponent<Animator>();
			animator_.runtimeAnimatorController = controller;
		}
	}
	
	public void Pulse(float delay)
	{
		// Nothing to pulse while no sprite is loaded or effects are turned off.
		if(sprite_ == null || sprite_.sprite == null || !displayEffects)
		{
			return;
		}

		effectSpriteRenderer.enabled = true;
		effectTween.delay = delay;
		// Rewinding first lets repeated pulses replay the full fade.
		effectTween.ResetToBeginning();
		effectTween.PlayForward();
	}
	
	public void ResetTween()
	{
		if(introTween)
		{
			introTween.ResetToBeginning();
			introTween.enabled = false;
			// Zero scale hides the slot until Show plays the intro forward.
			transform.localScale = new Vector3(0, 0, 0);
		}
	}
	
	private void Show()
	{
		if(introTween)
		{
			introTween.enabled = true;
			introTween.PlayForward();
		}
	}
	
	private void SetSprite(AlphaSprite s)
	{
		Sprite = s;
		Texture tex = Sprite.alpha;
		// With a separate alpha texture, the main renderer gets a normal material and the overlay
		// an additive one, both masking the sprite texture with _Alpha.
		if (tex != null) {
			spriteRenderer.material = new Material(Anim2DNormalAlpha);
			spriteRenderer.material.mainTexture = Sprite.sprite.texture;
			spriteRenderer.material.SetTexture("_Alpha",tex);
			
			effectSpriteRenderer.material = new Material(Anim2DAdditiveAlpha);
			effectSpriteRenderer.material.mainTexture = Sprite.sprite.texture;
			effectSpriteRenderer.material.SetTexture("_Alpha",tex);
		}
		
		// Includes inactive children, so every picker rebuilds its pick data against the new
		// sprite and material.
		SpritePicker[] spritePickers = GetComponentsInChildren<SpritePicker>(true);
		foreach(SpritePicker spritePicker in spritePickers)
		{
			spritePicker.enabled = true;
			spritePicker.UpdatePicking();
		}
	}

	public void SetEntity(Game.EntityStatic entityStatic)
	{
		if(entity_ != entityStatic)
		{
			// Cancels a pending icon load for the previous entity so its callback cannot overwrite
			// the new sprite.
			alphaSpriteLoader.cancelLoad();
		}
		// The sprite is replaced only when the slot was empty or the database ID differs; the same
		// ID keeps the current sprite.
		if( (entity_ == null && entityStatic != null) || entity_.getDatabaseID() != entityStatic.getDatabaseID())
		{
			entity_ = entityStatic;
			if (entityStatic.getType() == Game.Shared.EntityType.MONSTER) {
				SetSprite((entityStatic as Game.MonsterStatic).Egg);
			} else if (entityStatic.getType() == Game.Shared.EntityType.DECORATION) {
				SetSprite((entityStatic as Game.DecorationStatic).SmallIcon);
			} else {
				// The icon arrives asynchronously, so SetSprite runs later in the callback.
				alphaSpriteLoader.load(this, entityStatic.IconRef, (AlphaSprite x) => { 
				    SetSprite(x); 
				});
			}
			dirty_ = true;
		}
	}

	public void Clear()
	{
		// Releases the sprite's resources before dropping the reference.
		if(sprite_ != null) sprite_.clear();
		Sprite = null;
		entity_ = null;
		dirty_ = true;
	}
}
