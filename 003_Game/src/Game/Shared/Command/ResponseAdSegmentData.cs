/*
 * A response command with code 4001 that carries ad segment data under the base DATA_KEY. When
 * processed, it stores that data on the player with setAdSegmentData.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class ResponseAdSegmentData : ServerCommandResponse
	{
		public const int commandCode = 4001;

		protected AdData.AdSegmentData segmentData;

		public ResponseAdSegmentData(AdData.AdSegmentData segmentData, ServerTime when) : base(when)
		{
			this.segmentData = segmentData;
		}

		public ResponseAdSegmentData() {}

		// ---------------------------------------------------------------
		// Constants.

		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "segment_data_response";
		}

		// ---------------------------------------------------------------
		// JSON.

		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = base.buildJson();
			// The segment data is written without a null check, unlike the player state in
			// ResponseAccountSyncState, so it must be set before buildJson.
			builder.add(DATA_KEY, segmentData.toJson());
			return builder;
		}

		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			// The data key is required, since it is read unconditionally.
			segmentData = new AdData.AdSegmentData(json.getJsonObject(DATA_KEY));
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("ad segement response data is: {0} at time: {1}", segmentData.toJson().ToString(), this.when.getLong());
			player.setAdSegmentData(segmentData);
		}
	}
}
