/*
 * Mutes, unmutes or sets the volume of an instance. One integer field holds either a mute flag (1
 * or 0) or a volume, and settingVolume tells the two apart. Validation rejects any request that
 * would leave the state unchanged.
 */
using javax.json;

namespace Game.Shared.Command {
	public class GameEntityMute : ServerEntityCommand {
		protected const string SETTING_VOLUME_KEY = "volume";

		public const int commandCode = 1103;
		/// <summary>
		/// Negative values are treated as a volume of -mute regardless of settingVolume; for
		/// example, -5 sets the volume to 5.
		/// </summary>
		protected int mute;
		protected bool settingVolume;

		public GameEntityMute(ServerTime when, int instanceId, bool mute) : base(when, instanceId) {
			this.mute = (mute) ? 1 : 0;
			this.settingVolume = false;
		}

		public GameEntityMute(ServerTime when, int instanceId, int volume) : base(when, instanceId) {
			this.mute = volume;
			this.settingVolume = true;
		}

		public GameEntityMute() {
		}

		public override int commandType() {
			return (GameEntityMute.commandCode);
		}

		public override string commandName() {
			return ("entity_mute");
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder builder = base.buildJson();
			builder.add(ServerEntityCommand.MUTE_KEY, this.mute);
			builder.add(SETTING_VOLUME_KEY, this.settingVolume);
			return (builder);
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			this.mute = json.getInt(ServerEntityCommand.MUTE_KEY);
			// When the key is absent, settingVolume keeps its default of false, so the integer is
			// read as a mute flag unless it is negative.
			if (json.containsKey(SETTING_VOLUME_KEY)) {
				this.settingVolume = json.getBoolean(SETTING_VOLUME_KEY);
			}
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			var entity = player.findItemInstance(instanceId);
			if (entity == null) {
				return (ValidationCode.INCORRECT_OBJECT_TYPE);
			}

			// Each branch returns LIMIT_EXCEEDED when the requested value equals the current one.
			if (mute < 0) {
				if (entity.getVolume() == -mute) {
					return (ValidationCode.LIMIT_EXCEEDED);
				}
			}
			else if (settingVolume) {
				if (entity.getVolume() == mute) {
					return (ValidationCode.LIMIT_EXCEEDED);
				}
			}
			else if (entity.getMuted() == (mute > 0)) {
				return (ValidationCode.LIMIT_EXCEEDED);
			}

			return (ValidationCode.SUCCESS);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			if (settingVolume || mute < 0) {
				GameServerState.debugPrintCommand("entity #{0} setting volume to: {1} at time: {2}", instanceId, mute,
					when.getLong());
			}
			else {
				GameServerState.debugPrintCommand("entity #{0} setting mute to: {1} at time: {2}", instanceId, mute,
					when.getLong());
			}

			var instance = player.findItemInstance(instanceId);
			if (mute < 0) {
				instance.setVolume(-mute);
			}
			else if (settingVolume) {
				instance.setVolume(mute);
			}
			else {
				// Any positive value mutes and zero unmutes.
				instance.setMuted(mute > 0);
			}

			additionalMetricsData.add(INSTANCE_ID_KEY, instance);
		}
	}
}
