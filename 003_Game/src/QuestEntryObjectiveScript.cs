/*
 * Fills one objective row from a goal. Any {total} placeholder in the goal's description is
 * replaced with clamped progress from the quest log. Each {digits} token is swapped for the
 * localized name of the item with that database id. The tick toggle is set from the log's results.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using UnityEngine;
using UnityCommon; 

public class QuestEntryObjectiveScript : MonoBehaviour {

	public UILabel objectiveLabel;
	public UIToggle objectiveToggle;

	public void Init (QuestGoalBase objective, QuestBase.LogLayerBase objectiveLog, int objectiveIndex)
	{
		string key = objective.Description;
		int itemDatabaseID = 0;
		// Each token is an item database id in braces, e.g. "{1234}" gives id 1234.
		Regex itemID = new Regex(@"\{(?<itemID>\d+)\}");
		MatchCollection matches = itemID.Matches(key);
		List<int> itemIDsUsed = new List<int>();
		foreach (Match singleMatch in matches)
		{
			itemDatabaseID = Int32.Parse(singleMatch.Groups["itemID"].Value);
			itemIDsUsed.Add(itemDatabaseID);
		}

		Regex total = new Regex(@"{total}");
		Match totalMatch = total.Match(key);

		if (totalMatch.Success)
		{
			if (objectiveLog.HasGoals)
			{
				// With per-goal logs, progress comes from the entry at objectiveIndex; it is
				// clamped to 0..goal target, so a count of 7 against a target of 5 shows "5",
				// formatted with group separators.
				int totalComplete = Mathf.Clamp(objectiveLog.get(objectiveIndex).count, 0, (int)objective.count.count);
				key = total.Replace(key, totalComplete.ToString("N0"));
			}
			else
			{
				int totalComplete = Mathf.Clamp(objectiveLog.count, 0, (int)objective.count.count);
				key = total.Replace(key, totalComplete.ToString("N0"));
			}
		}

		if (objectiveLog != null)
		{
			// Once the whole quest's result is true, every row is ticked whatever its own sub-goal
			// says.
			if (objectiveLog.HasGoals && !objectiveLog.result)
			{
				objectiveToggle.value = objectiveLog.get(objectiveIndex).result;
			}
			else
			{
				objectiveToggle.value = objectiveLog.result; 
			}
		}


		MatchEvaluator tempEvaluator = new MatchEvaluator(Replace);
		objectiveLabel.text = key; 
		foreach (int id in itemIDsUsed)
		{
			// The Replace callback turns each id token into the localized item name.
			objectiveLabel.text = itemID.Replace(objectiveLabel.text, tempEvaluator); 
		}
		UIWidget parentWidget = transform.parent.gameObject.GetComponent<UIWidget>();
		if (parentWidget)
		{
			int parentDepth = transform.parent.gameObject.GetComponent<UIWidget>().depth;
			// The label is drawn one depth above its parent widget so it renders on top.
			objectiveLabel.gameObject.GetComponent<UIWidget>().depth = parentDepth +1;
		}
	}
	private string Replace(Match m)
	{
		EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(Int32.Parse(m.Groups["itemID"].Value));
		return UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entity.getName());
	}
}
