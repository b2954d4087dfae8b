/*
 * Describes one admin mail for a time window: subject and message IDs, a target platform, a
 * spending range and a list of attachments, with conversion to and from JSON. Constructors either
 * take the fields directly or hand a JSON object to fromJson, and toJson writes them back under
 * the same keys. fromJson accepts both the attachments array and an older single item/amount form,
 * so stored data in either shape loads into the same list.
 */
using javax.json;
using Game.Shared;
using System;
using System.Collections.Generic;

namespace AdminMailSystem.Shared
{
    public class AdminMailItemBase
    {
        const string START_TIME_KEY = "start_time";
        const string END_TIME_KEY = "end_time";
        const string SUBJECT_KEY = "subject_id";
        const string MESSAGE_KEY = "message_id";
        const string ITEM_ID_KEY = "item";
        const string AMOUNT_KEY = "amount";
        const string ATTACHMENTS_KEY = "attachments";
        const string PLATFORM_KEY = "platform";
        const string MIN_SPENT_KEY = "min_spent";
        const string MAX_SPENT_KEY = "max_spent";
        const string ID_KEY = "id";

        public AdminMailItemBase()
        {
        }

        /// <summary>
        /// Each given attachment is rebuilt from its own JSON with data format 0, so the list holds
        /// new Attachment objects rather than the caller's. A null params array gives an empty
        /// list.
        /// </summary>
        public AdminMailItemBase(String subject, String message, String platform, Int32 minSpent, Int32 maxSpent, long startTime, long endTime, params MailSystem.Attachment[] attachments)
        {
            subjectId = subject;
            messageId = message;
            this.platform = platform;
            this.minSpent = minSpent;
            this.maxSpent = maxSpent;
            this.startTime = startTime;
            this.endTime = endTime;
            this.attachments = new List<MailSystem.Attachment>();
            for (int i = 0; attachments != null && i < attachments.Length; ++i)
            {
                this.attachments.Add(new MailSystem.Attachment(0, attachments[i].toJson().build()));
            }
        }

        /// <summary>
        /// Sets id after the chained constructor has run; the constructor it chains to leaves id
        /// null, and toJson then omits the id key.
        /// </summary>
        public AdminMailItemBase(String id, String subject, String message, String platform, Int32 minSpent, Int32 maxSpent, long startTime, long endTime, params MailSystem.Attachment[] attachments)
            : this(subject, message, platform, minSpent, maxSpent, startTime, endTime, attachments)
        {
            this.id = id;
        }
        
        public AdminMailItemBase(int dataFormat, JsonObject json)
        {
            fromJson(dataFormat, json);
        }

        public String id { get; set; }
        public long startTime { get; set; }
        public long endTime { get; set; }
        public String messageId { get; set; }
        public String subjectId { get; set; }
        public List<MailSystem.Attachment> attachments { get; set; }
        public String platform { get; set; }
        public Int32 minSpent { get; set; }
        public Int32 maxSpent { get; set; }

        /// <summary>
        /// Json serialize the item.
        /// </summary>
        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            if (id != null)
            {
                json.add(ID_KEY, id);
            }
            json.add(START_TIME_KEY, startTime);
            json.add(END_TIME_KEY, endTime);
            json.add(SUBJECT_KEY, subjectId);
            json.add(MESSAGE_KEY, messageId);
            json.add(PLATFORM_KEY, platform);
            json.add(MIN_SPENT_KEY, minSpent);
            json.add(MAX_SPENT_KEY, maxSpent);

            var attachmentsJson = GameServerStateBase.getJsonFactory().createArrayBuilder();
            // Needs attachments to be set. The parameterless constructor does not create the list,
            // while the other constructors and fromJson do.
            for (int i = 0; i < attachments.Count; ++i)
            {
                attachmentsJson.add(attachments[i].toJson());
            }
            json.add(ATTACHMENTS_KEY, attachmentsJson);

            return json.build();
        }

        public void fromJson(int dataFormat, JsonObject json)
        {
            // A missing key keeps whatever value its field already held, so fromJson can layer
            // partial data onto an existing item. Attachments are the exception and are always
            // replaced.
            if (json.containsKey(START_TIME_KEY))
            {
                startTime = json.getJsonNumber(START_TIME_KEY).longValue();
            }

            if (json.containsKey(END_TIME_KEY))
            {
                endTime = json.getJsonNumber(END_TIME_KEY).longValue();
            }

            // If reading either string throws, both subject and message become empty, including
            // one that was already read successfully.
            try
            {
                if (json.containsKey(SUBJECT_KEY))
                {
                    subjectId = json.getString(SUBJECT_KEY);
                }

                if (json.containsKey(MESSAGE_KEY))
                {
                    messageId = json.getString(MESSAGE_KEY);
                }
            }
            catch
            {
                subjectId = String.Empty;
                messageId = String.Empty;
            }

            // The attachments array takes priority, and the legacy keys are read only when it is
            // absent. For example, {"item": 42} without an amount yields one attachment of item 42
            // with amount 1.
            attachments = new List<MailSystem.Attachment>();
            if (json.containsKey(ATTACHMENTS_KEY))
            {
                var attachmentsJson = json.getJsonArray(ATTACHMENTS_KEY);
                for (int i = 0; i < attachmentsJson.size(); ++i)
                {
                    attachments.Add(new MailSystem.Attachment(dataFormat, attachmentsJson.getJsonObject(i)));
                }
            }
            else if (json.containsKey(ITEM_ID_KEY)) //to support the legacy single item format
            {
                Int32 itemID = json.getInt(ITEM_ID_KEY);
                Int32 amount = 1;
                if (json.containsKey(AMOUNT_KEY))
                {
                    amount = json.getInt(AMOUNT_KEY);
                }

                attachments.Add(new MailSystem.Attachment(itemID, string.Empty, amount, 1, 0, 0, 0, 0));
            }

            if (json.containsKey(PLATFORM_KEY))
            {
                platform = json.getString(PLATFORM_KEY);
            }

            if (json.containsKey(MIN_SPENT_KEY))
            {
                minSpent = json.getInt(MIN_SPENT_KEY);
            }

            if (json.containsKey(MAX_SPENT_KEY))
            {
                maxSpent = json.getInt(MAX_SPENT_KEY);
            }

            // id is read last and only when present, so a JSON object without it keeps an id set
            // by an earlier call.
            if (json.containsKey(ID_KEY))
            {
                id = json.getString(ID_KEY);
            }
        }
    }
}
