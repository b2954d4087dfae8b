/*
 * Stat row for the current island's combined capacity: used beds and storage over storage beds
 * plus beds. With 4 storage beds, 10 beds and 9 used, it reads 9/14.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatTotalIslandStorage : StatBase
{
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public UILabel result;

	public override void Init(UIGameEntity entity)
	{
		int islandId = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
		label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
		result.text = Game.GameServerState.Instance.usedBedsAndStorage(islandId) + "/" + ((Game.GameServerState.Instance.storageBedCount(islandId)) + Game.GameServerState.Instance.bedCount(islandId)).ToString();
	}
}
