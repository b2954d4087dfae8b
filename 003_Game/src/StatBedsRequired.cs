/*
 * Stat row showing how many beds a monster needs; for other entities Init writes nothing.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatBedsRequired : StatBase
{
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public UILabel result;

	public override void Init(UIGameEntity entity)
	{
		if (entity.InstanceItem.getStaticData().getType() == Game.Shared.EntityType.MONSTER)
		{
			label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
			result.text = ((Game.MonsterStatic)entity.InstanceItem.getStaticData()).getBeds().ToString();
		}
	}

	public override bool Valid(UIGameEntity entity)
	{
		// Monster rows appear only on the player's core island. Rows for other types always pass.
		if (entity.Type == Game.Shared.EntityType.MONSTER)
		{
			Game.IslandStatic island = Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
			return (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == island.getDatabaseID());
		}

		return true;
	}
}
