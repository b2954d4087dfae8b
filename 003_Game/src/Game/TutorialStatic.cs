/*
 * Holds tutorial setup as a ScriptableObject asset: a scripted prefab, a quest, a list of entity
 * statics, and banner and popup strings.
 */
using System.Collections.Generic;
using Localization;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Game
{
	public class TutorialStatic : ScriptableObject
	{
		[ShowInInspector] 
		public GameObject TutorialScriptedPrefab;
		[ShowInInspector] 
		public QuestStatic TutorialQuest;
		[ShowInInspector] 
		public List<EntityStatic> TutorialEntityStatic;
		[ShowInInspector]
		[QUANEROKey(typeof(string))]
		public string Banner;
		[ShowInInspector]
		[QUANEROKey(typeof(string))]
		public string Popup;
	}
}
