using javax.json;

namespace Game.Shared.Command
{
	/// <summary>
	/// Renames a monster; a null name resets it to a generated default name.
	/// </summary>
	public class GameEntityRename : ServerEntityCommand
	{
		public const int commandCode = 1106;
	
		protected string name;

		public GameEntityRename(ServerTime when, int instanceId, string name) : base(when, instanceId)
		{
			this.name = name;
		}
		
		public GameEntityRename() {}
		
		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "entity_rename";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson();
			// A null name is left out of the JSON, and fromJson maps a missing key back to null,
			// so a reset survives the round trip.
			if(name != null)
				b.add(MONSTER_NAME_KEY, name);
			return b;
		}
		public override void fromJson (JsonObject json)
		{ 
			base.fromJson(json);
			if(json.containsKey(MONSTER_NAME_KEY))
			{
				name = json.getString(MONSTER_NAME_KEY);
			}
			else
			{
  				name = null;
			}
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			WorldEntity ent = player.findItemInstance(instanceId);
			// A missing entity and a non-monster both report INCORRECT_OBJECT_TYPE.
			if(ent == null || ent.getObjectType() != EntityType.MONSTER)
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			return ValidationCode.SUCCESS;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("entity #{0} rename to: {1} at time: {2}", instanceId, name, when.getLong());
			WorldEntity ent = player.findItemInstance(instanceId);
			// The cast relies on checkValidity having confirmed the entity is a monster.
			Monster monster = (Monster)ent;
			string nameToSet = name;
			if (name == null) {
				//reset it to defualt...
				nameToSet = ((MonsterStatic)monster.getStaticData()).getDefaultName(player.getMyGlobalRNG());
			} else {
				//if we have an old client, we need to check to see if the name equals the actual default name
				//if it does, we need to reset the name to its default so the user can see the old name on an old client
				bool triggerQuest = false;
				// The default name is drawn from a copy of the player's RNG; the copy is kept only
				// when the name matches, so a non-matching rename leaves the RNG untouched.
				if (GameServerState.Instance.getClientVersion() < 8929) {
					RNG test = new RNG (player.getMyGlobalRNG ());
					if (nameToSet == ((MonsterStatic)monster.getStaticData ()).getDefaultName (test)) {
						player.internalSetMyGlobalRNG (test);
						triggerQuest = true;
					}
				}
				// A rename that only restores the default name does not count toward the
				// MONSTER_RENAME quest.
				if (!triggerQuest) {
					GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent(QuestEventName.MONSTER_RENAME, 0));
				}
			}
			monster.setName (nameToSet);

			additionalMetricsData.add(INSTANCE_ID_KEY, ent);
		}

	}
}
