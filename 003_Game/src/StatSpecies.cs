/*
 * Stat row showing the localized name from a monster's static data; for entities of any other
 * type, Init leaves both labels as they are.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatSpecies : StatBase
{
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public UILabel result;

	public override void Init(UIGameEntity entity)
	{
		if (entity.InstanceItem.getStaticData().getType() == Game.Shared.EntityType.MONSTER)
		{
			label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
			result.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(((Game.MonsterStatic)entity.InstanceItem.getStaticData()).getName());
		}
	}
}
