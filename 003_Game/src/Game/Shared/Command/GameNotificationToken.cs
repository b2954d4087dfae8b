/*
 * Receives a push notification token and its platform string from the client. It serializes the
 * two strings and rejects the command when either is null. The processing step is empty, so
 * nothing in this class stores the values on the player.
 */
namespace Game.Shared.Command {
    /**
     * Purpose: Player saving his notification token and platform.
     * */
    public class GameNotificationToken : UnauthenticatedServerCommand {
        public const int commandCode = 600;

        /// <summary>
        /// Both are set together by the constructor or fromJson; the parameterless constructor
        /// leaves them null, which checkValidity refuses.
        /// </summary>
        protected string token;
        protected string platform;

        public GameNotificationToken(ServerTime when, string t, string p) : base(when) {
            token = t;
            platform = p;
        }

        public GameNotificationToken() : base() { }

        #region Serializers

        public override int commandType() {
            return GameNotificationToken.commandCode;
        }

        public override string commandName() {
            return "notification_token";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(NOTIFICATION_TOKEN, this.token);
            json.add(PURCHASE_PLATFORM, this.platform);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.token = json.getString(NOTIFICATION_TOKEN);
            this.platform = json.getString(PURCHASE_PLATFORM);
        }

        #endregion

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            // Any non-null pair passes; a null in either field gives UNKNOWN_FAILURE.
            if(this.token == null || this.platform == null) {
                return ValidationCode.UNKNOWN_FAILURE;
            }

            return ValidationCode.SUCCESS;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
        }

        #endregion
    }
}
