using Game.Shared;
using javax.json;
using MailSystem.Shared;

#if UNITY_EDITOR
using AdvancedInspector;
#endif  


namespace MailSystem
{
	#if UNITY_EDITOR
	[AdvancedInspector.Inspect]
	#endif
	public class Attachment : AttachmentBase
	{
		public Attachment (int dataFormat, JsonObject json) : base(dataFormat, json) {}
		public Attachment (
			int dbId,
			string rewardId,
			int amount,
			int level,
			int islandId,
			int slots,
			int creditValue,
			int flags
			)
			: base(
			dbId,
			rewardId,
			amount,
			level,
			islandId,
			slots,
			creditValue,
			flags
			) {}
	}
}
