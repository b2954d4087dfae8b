/*
 * Defines the player-profile commands: setting a Facebook id, display image, display message and
 * display name; checking and redeeming a redemption code, with the server's response to the check;
 * and marking the tutorial complete. Each setting or code command carries one string. It writes
 * that string under a fixed JSON key in buildJson and reads it back from the same key in fromJson,
 * so the two must stay in step. checkValidity only tests the string's presence or length, and the
 * setting commands then write the value into PlayerState. The redemption commands share one length
 * rule through ServerRedemptionCode.codeValidity and change no player state.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command {
	public class ServerFacebookID : UnauthenticatedServerCommand {
		public const int commandCode = 603;
		/// <summary>
		/// Set by the constructor or by fromJson; checkValidity rejects null and values longer than
		/// 32 characters.
		/// </summary>
		protected string id;

		public ServerFacebookID(ServerTime when, string id) : base(when) {
			this.id = id;
		}

		public ServerFacebookID() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "player_change_facebook_id";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(FACEBOOK_ID_KEY, id);
			return json;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			// Accepts 0 to 32 characters, so an empty id passes while a 33-character id returns
			// UNKNOWN_FAILURE.
			if (id == null || id.Length < 0 || id.Length > 32) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			id = json.getString(FACEBOOK_ID_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("changing facebook id to {0} at time: {1}", id, when.getLong());
			player.setFacebookId(id);
		}
	}

	public class ServerPlayerImage : UnauthenticatedServerCommand {
		public const int commandCode = 604;
		protected string image;

		public ServerPlayerImage(ServerTime when, string image) : base(when) {
			this.image = image;
		}

		public ServerPlayerImage() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "player_change_image";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(PLAYER_IMAGE_KEY, image);
			return json;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			// A null or empty image is rejected; no upper length limit is applied here.
			if (string.IsNullOrEmpty(image)) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			image = json.getString(PLAYER_IMAGE_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("changing display image from:{0} to {1} at time: {2}", player.getDisplayImage(), image, when.getLong());
			player.setDisplayImage(image);
		}
	}

	public class ServerPlayerMessage : UnauthenticatedServerCommand {
		public const int commandCode = 602;
		/// <summary>
		/// May stay null, since fromJson can leave it unset and checkValidity accepts null;
		/// internalProcess then clears the display message.
		/// </summary>
		protected string message;

		public ServerPlayerMessage(ServerTime when, string message) : base(when) {
			this.message = message;
		}

		public ServerPlayerMessage() : base () {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "player_change_message";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(PLAYER_MESSAGE_KEY, message);
			return json;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			// Null skips the length check and is valid; only a message longer than
			// maxPlayerMessageLength is rejected, e.g. 141 characters against a limit of 140.
			if(message != null && GameServerState.Instance.maxPlayerMessageLength() < message.Length) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			// The key is optional, so for an instance made by the parameterless constructor, JSON
			// without it yields a command that clears the display message.
			if (json.containsKey(PLAYER_MESSAGE_KEY)) {
				message = json.getString(PLAYER_MESSAGE_KEY);
			}
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("changing display message from:{0} to {1} at time: {2}", player.getDisplayMessage(), message, when.getLong());
			// An empty string is normalized to null, so a cleared message is stored the same way
			// whether the client sent an empty string or nothing.
			if(message != null && message.Length > 0) {
				player.setDisplayMessage(message);
			} else {
				player.setDisplayMessage(null);
			}
		}
	}

	public class ServerPlayerName : UnauthenticatedServerCommand {
		public const int commandCode = 601;
		protected string name;

		public ServerPlayerName(ServerTime when, string name) : base(when) {
			this.name = name;
		}

		public ServerPlayerName() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "player_change_name";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(PLAYER_NAME_KEY, name);
			return json;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			// Names must be 1 to 15 characters; a 16-character name returns UNKNOWN_FAILURE.
			if(name.Length < 1 || name.Length > 15) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			name = json.getString(PLAYER_NAME_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("changing display name from Old Name:{0} to {1} at time: {2}", player.getDisplayName(), name, when.getLong());
			player.setDisplayName(name);
		}
	}

	public class ServerRedemptionCode : UnauthenticatedServerCommand {
		public const int commandCode = 610;
		protected string code;

		public ServerRedemptionCode(ServerTime when, string code) : base(when) {
			this.code = code;
		}

		public ServerRedemptionCode() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			// The JSON key constant doubles as this command's name.
			return REDEMPTION_CODE_KEY;
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(REDEMPTION_CODE_KEY, code);
			return json;
		}

		/// <summary>
		/// Shared length rule for redemption codes, 4 to 24 characters inclusive: "ABC" fails and
		/// "ABCD" passes.
		/// </summary>
		public static bool codeValidity(string code) {
			if(code.Length < 4 || code.Length > 24) {
				return false;
			}
			return true;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			if(!ServerRedemptionCode.codeValidity(code)) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			code = json.getString(REDEMPTION_CODE_KEY);
		}

		/// <summary>
		/// Only logs; this method changes no player state.
		/// </summary>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("redeeming code:{0} at time: {1}", code, when.getLong());
		}
	}

	public class ServerRedemptionCodeCheck : UnauthenticatedServerCommand {
		public const int commandCode = 612;
		protected string code;

		public ServerRedemptionCodeCheck(ServerTime when, string code) : base(when) {
			this.code = code;
		}

		public ServerRedemptionCodeCheck() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "redemption_check";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(REDEMPTION_CODE_KEY, code);
			return json;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			if(!ServerRedemptionCode.codeValidity(code)) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			code = json.getString(REDEMPTION_CODE_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("cheking redemption code:{0} at time: {1}", code, when.getLong());
		}
	}

	public class ResponseRedemptionCodeCheck : ServerCommandResponse {
		public const int commandCode = 613;
		protected string code;
		/// <summary>
		/// Set to 0 by the full constructor; fromJson stores whatever number arrives, but
		/// rewardItems are always parsed with format 0.
		/// </summary>
		protected int dataFormat;
		/// <summary>
		/// Reward list for the checked code, sent under GIFT_LIST_KEY.
		/// </summary>
		protected System.Collections.Generic.List<InventoryEntity> rewardItems;

		public ResponseRedemptionCodeCheck(ServerTime when, string code, System.Collections.Generic.List<InventoryEntity> rewardItems) : base(when) {
			this.code = code;
			this.rewardItems = rewardItems;
			dataFormat = 0;
		}

		public ResponseRedemptionCodeCheck() : base(){}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "response_redemption_check";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(REDEMPTION_CODE_KEY, code);
			json.add(DATA_FORMAT_KEY, dataFormat);
			// Written with the format-0 encoder to match the fixed format 0 that fromJson passes
			// to jsonArrayToList.
			json.add(GIFT_LIST_KEY, InventoryEntityBase.listToJsonArrayFormat0(rewardItems));
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			code = json.getString(REDEMPTION_CODE_KEY);
			dataFormat = json.getInt(DATA_FORMAT_KEY);
			rewardItems = InventoryEntityBase.jsonArrayToList(0, json.getJsonArray(GIFT_LIST_KEY));
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("response for redemption code:{0} at time: {1}", code, when.getLong());
		}
	}

	public class ServerTutorialComplete : UnauthenticatedServerCommand {
		public const int commandCode = 605;

		public ServerTutorialComplete(ServerTime when) : base(when) {}

		public ServerTutorialComplete() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "player_complete_tutorial";
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			return ValidationCode.SUCCESS;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("setting tutorial complete at time: {0}", when.getLong());

			// Validation always succeeds, so repeating this command just sets the flag again.
			player.getInfo().setTutorialComplete(true);
		}
	}
}
