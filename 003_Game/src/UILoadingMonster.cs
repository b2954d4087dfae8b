/*
 * Monster variant of the loading entity: it binds the child animation renderer and applies flip on
 * Awake. For a monster, Init also creates an egg placeholder anchored to the grid display, whose
 * sprite picker points back at this entity.
 */
using Game;
using UnityCommon.Anim2D;

using UnityEngine;
using Sirenix.OdinInspector;

public class UILoadingMonster : UILoadingEntity
{
	[ShowInInspector]
	public GameObject monsterEggPlaceholderPrefab;
	private MonsterEggPlaceholder monsterEggPlaceholder;

	protected override void Awake()
	{
		base.Awake ();

		animRenderer = GetComponentInChildren<AnimRenderer2D>();
		UpdateAnimFlip();
	}

	public override void Init(EntityStatic entityStatic)
	{
		base.Init (entityStatic);
		if (entityStatic is MonsterStatic)
		{
			GameObject monsterEggPlaceholderObject = GameObject.Instantiate(monsterEggPlaceholderPrefab);

			monsterEggPlaceholder = monsterEggPlaceholderObject.GetComponent<MonsterEggPlaceholder>();
			monsterEggPlaceholder.Init(entityStatic as MonsterStatic, GetComponentInChildren<GridObjectDisplay>().transform);

			monsterEggPlaceholder.GetComponentInChildren<SpritePicker>().targetEntity = this;
		}
	}
}
