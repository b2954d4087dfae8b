/*
 * Stat row showing the instance's level. As with the beds row, monsters show it only on the core
 * island, while every other type always does.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatLevel : StatBase
{
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public UILabel result;

	public override void Init(UIGameEntity entity)
	{
		label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
		result.text = entity.InstanceItem.getLevel().ToString();
	}

	public override bool Valid(UIGameEntity entity)
	{
		if (entity.Type == Game.Shared.EntityType.MONSTER)
		{
			Game.IslandStatic island = Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
			return (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == island.getDatabaseID());
		}

		return true;
	}
}
