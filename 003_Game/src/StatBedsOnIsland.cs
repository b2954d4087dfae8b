/*
 * Stat row showing beds in use over total beds on the current island, such as 3/10, whatever
 * entity is passed in.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatBedsOnIsland : StatBase
{
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public UILabel result;

	public override void Init(UIGameEntity entity)
	{
		int islandId = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
		label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
		result.text = Game.GameServerState.Instance.usedBeds(islandId) + "/" + Game.GameServerState.Instance.bedCount(islandId).ToString();
	}
}
