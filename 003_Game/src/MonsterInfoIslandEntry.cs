/*
 * Fills one island row in a monster's info list with the island's icon, its localized name and a
 * localized level label. The label's {TELEPORT_MONSTER_LEVEL} placeholder is replaced by the
 * island's teleport level. The stored IslandStatic is exposed so the list can sort rows by that
 * level.
 */
using UnityEngine;
using Game;
using UnityCommon.Util;

public class MonsterInfoIslandEntry : MonoBehaviour 
{
	public IslandStatic IslandStatic { get { return islandStatic; } }
	
	public UI2DSprite islandSprite;
	public UILabel islandName;
	public UILabel levelLabel;
	
	private IslandStatic islandStatic;
	private MonsterStatic monster;
	
	public void Init(IslandStatic islandStatic, MonsterStatic monster)
	{
		this.monster = monster;

        IslandDataContainer container = GameServerState.Instance.getStaticData().islandContainer(islandStatic.getDatabaseID());
		this.islandStatic = islandStatic;
		islandSprite.sprite2D = container.Icon;
		islandName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(islandStatic.getIslandName());
		
		string text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_TELEPORT_ENTRY_MONSTER_LEVEL");
		
		System.Text.RegularExpressions.Regex levelRegex = new System.Text.RegularExpressions.Regex("{TELEPORT_MONSTER_LEVEL}");
		// Every match is replaced; a teleportLevel of 15 puts "15" where the placeholder was.
		text = levelRegex.Replace(text, islandStatic.teleportLevel.ToString());
		
		levelLabel.text = text;
	}
}
