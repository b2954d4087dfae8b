/*
 * Menu for the castle that initializes the bed and storage stat widgets for the selected target.
 */
using UnityEngine;

using Game;
using UnityCommon;

public class CastleMenuScript : MenuScript {
	public StatBedsOnIsland bedsStat;
	public StatTotalIslandStorage storageStat;

	public override void Init()
	{ 
		base.Init();
		bedsStat.Init(target);
		storageStat.Init(target);
		ScaleToScreen();
	}

	public override void Pop(){
		base.Pop();
	}
	
}
