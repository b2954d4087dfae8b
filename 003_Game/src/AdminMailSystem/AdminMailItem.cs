/*
 * Client-side admin mail item with no behavior of its own; its three constructors pass their
 * arguments unchanged to the shared base, either to rebuild an item from JSON with a data format
 * or to build one from fields, with or without an explicit id.
 */
using javax.json;
using static AdminMailSystem.Shared.AdminMailItemBase;

namespace AdminMailSystem {
    public class AdminMailItem : AdminMailSystem.Shared.AdminMailItemBase {

        public AdminMailItem(int dataFormat, JsonObject json) : base(dataFormat, json) {
        }

        public AdminMailItem(string subject, string message, string platform, int minSpent, int maxSpent, long startTime,
            long endTime, params MailSystem.Attachment[] attachments) : 
            base(subject, message, platform, minSpent, maxSpent, startTime, endTime, attachments) {
        }
        public AdminMailItem(string id, string subject, string message, string platform, int minSpent, int maxSpent, long startTime, 
            long endTime, params MailSystem.Attachment[] attachments) : 
            base(id, subject, message, platform, minSpent, maxSpent, startTime, endTime, attachments) {
        }
    }
}
