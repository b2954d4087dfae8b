/*
 * Lists data-format version numbers for player dynamic data fields; StaticDataFormatVersions
 * declares no members.
 */
namespace Game.Shared {
    public class DynamoPlayerDataFormatVersions {
        // Player Dynamic Data
        public static short REWARD_AMOUNT_CLAIMED = 5424;
        public static short MAIL_SENDER_IMAGE = 5711;
        public static short LAST_COMMAND_NUMBER = 6643;
    }

    public class StaticDataFormatVersions {
    }
}
