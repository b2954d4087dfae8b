/*
 * Shows a monster's egg sprite under a given parent and drives its hatch animation, raising
 * HatchCompleteEvent when HatchComplete is called.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class MonsterEggPlaceholder : MonoBehaviour {
	public delegate void HatchCompleteDelegate();
	public event HatchCompleteDelegate HatchCompleteEvent;

	public Shader Anim2DNormalAlpha;
	public SpriteRenderer spriteRenderer;
	Animator animator;

	// Use this for initialization
	void Awake () {
		animator = GetComponent<Animator>();
	}

	public void Init(Game.MonsterStatic monsterStatic, Transform root)
	{
		transform.parent = root;
		// Sits one unit above the root's origin with identity rotation and unit scale.
		transform.localPosition = new Vector3(0, 1, 0);
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		
		spriteRenderer.sprite = monsterStatic.Egg.sprite;
		spriteRenderer.sprite = monsterStatic.Egg.sprite;
		// A new material masks the egg texture with its separate alpha texture through _Alpha.
		spriteRenderer.material = new Material(Anim2DNormalAlpha);
		spriteRenderer.material.mainTexture = monsterStatic.Egg.sprite.texture;
		spriteRenderer.material.SetTexture("_Alpha",monsterStatic.Egg.alpha);
	}

	public void Hatch()
	{
		// Uses the Animator cached in Awake.
		animator.SetTrigger("BeginHatch");
	}

	public void HatchComplete()
	{
		if(HatchCompleteEvent != null)
		{
			HatchCompleteEvent();
		}
	}
}
