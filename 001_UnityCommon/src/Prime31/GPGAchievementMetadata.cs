/*
 * Plain data holder for one achievement's metadata: ids, name and description, step counts,
 * numeric type and state codes, progress, timestamp, icon URLs and experience value.
 */
using UnityEngine;


namespace Prime31
{
	public class GPGAchievementMetadata
	{
		public string formattedCompletedSteps;
		public string achievementId;
		public string achievementDescription;
		public int numberOfSteps;
		public int type;
		public double lastUpdatedTimestamp;
		public string formattedNumberOfSteps;
		public int state;
		public double progress;
		public string revealedIconUrl;
		public string unlockedIconUrl;
		public string name;
		public int completedSteps;
		public long xpValue;
	}

}
