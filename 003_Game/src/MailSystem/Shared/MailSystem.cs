/*
 * Holds the shared mail data: attachments that track how much of a granted amount has been
 * claimed, mails that own attachments keyed by a string id, a mailbox of mails keyed by mail id,
 * and a token box of timestamped token rewards. Each class writes itself with toJson and reads the
 * same keys back in a JSON constructor or fromJson, and nested objects are built through the Mail,
 * Attachment and TokenReward constructors that take a data format and a JSON object. Claiming
 * flows downward: MailBase.collectAttachment raises one attachment's numCollected and then marks
 * the mail collected once every attachment is fully claimed, and MailboxBase.hasUncollectedMail
 * asks each mail the same per-attachment question.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

namespace MailSystem.Shared {
   using MasterTextSystem;
   using System.Collections;
   using Game.Shared;

   /// <summary>
   /// One attachment line: which database item is granted and how many (amount), how many have
   /// already been claimed (numCollected), plus the item's level, island, slots, credit and flags.
   /// </summary>
   public class AttachmentBase {
      #region Serialization

      protected const string DATABASE_ID_KEY = "dbId";
      protected const string AMOUNT_KEY = "amount";
      protected const string NUM_COLLECTED_KEY = "num_collected";
      protected const string LEVEL_KEY = "level";
      protected const string ISLAND_KEY = "island";
      protected const string REWARD_KEY = "rewardId";
      protected const string SLOT_KEY = "slot";
      protected const string CREDIT_VALUE_KEY = "credit";
      protected const string FLAGS_VALUE_KEY = "flags";

      #endregion

      /// <summary>
      /// numCollected is not set here, so it stays 0 and a new attachment starts with all of its
      /// amount unclaimed.
      /// </summary>
      public AttachmentBase(int dbId, string rewardId, int amount, int level, int islandId, int slots, int creditValue, int flags) {
         this.dbId = dbId;
         this.amount = amount;
         this.level = level;
         this.islandId = islandId;
         this.rewardId = rewardId;
         this.slots = slots;
         this.creditValue = creditValue;
         this.flags = flags;
      }

      /// <summary>
      /// dbId, amount, num_collected, level, island and rewardId must be present; slot, credit and
      /// flags fall back to 0 when missing, which matches toJson leaving credit and flags out when
      /// they are 0.
      /// </summary>
      public AttachmentBase(int dataFormat, javax.json.JsonObject o) {
         dbId = o.getInt(DATABASE_ID_KEY);
         amount = o.getInt(AMOUNT_KEY);
         numCollected = o.getInt(NUM_COLLECTED_KEY);
         level = o.getInt(LEVEL_KEY);
         islandId = o.getInt(ISLAND_KEY);
         rewardId = o.getString(REWARD_KEY);
         slots = (o.containsKey(SLOT_KEY)) ? o.getInt(SLOT_KEY) : 0;
         creditValue = (o.containsKey(CREDIT_VALUE_KEY)) ? o.getInt(CREDIT_VALUE_KEY) : 0;
         flags = (o.containsKey(FLAGS_VALUE_KEY)) ? o.getInt(FLAGS_VALUE_KEY) : 0;
      }

      public int dbId { get; private set; }
      public int amount { get; private set; }
      public int numCollected { get; private set; }
      public int level { get; private set; }
      public int slots { get; private set; }
      public int islandId { get; private set; }
      public string rewardId { get; private set; }
      public int creditValue { get; private set; }
      public int flags { get; private set; }

      /// <summary>
      /// Worked example: amount 5 and numCollected 2 gives uncollected 3; allCollected becomes true
      /// only when the two counts are exactly equal.
      /// </summary>
      public int uncollected { get { return amount - numCollected; } }
      public bool allCollected { get { return amount == numCollected;} }
      

      public javax.json.JsonObjectBuilder toJson() {
         var jObj = GameServerStateBase.getJsonFactory().createObjectBuilder();
         jObj.add(DATABASE_ID_KEY, dbId);
         jObj.add(AMOUNT_KEY, amount);
         jObj.add(NUM_COLLECTED_KEY, numCollected);
         jObj.add(LEVEL_KEY, level);
         jObj.add(ISLAND_KEY, islandId);
         jObj.add(REWARD_KEY, rewardId);
         jObj.add(SLOT_KEY, slots);
         // Zero flags and zero credit are omitted, and the reading constructor restores them as 0,
         // so they survive a round trip; slot is always written.
         if (flags != 0) {
            jObj.add(FLAGS_VALUE_KEY, flags);
         }
         if(creditValue != 0)
            jObj.add(CREDIT_VALUE_KEY, creditValue);
         return jObj;
      }

      /// <summary>
      /// The number is added with no check against amount; MailBase.collectAttachment only calls
      /// this while allCollected is false.
      /// </summary>
      public void collect(int number) {
         numCollected += number;
      }

   }

   /// <summary>
   /// A single mail: sender details, message and subject text, a start and end time, a platform,
   /// read and collected state, and its attachments keyed by string id.
   /// </summary>
   public class MailBase {
      #region Serialization

      protected const string ID_KEY = "key";
      protected const string SENDER_ID_KEY = "sender_id";
      protected const string SENDER_NAME_KEY = "sender_name";
      protected const string SENDER_IMAGE_KEY = "sender_image";
      protected const string MESSAGE_KEY = "message";
      protected const string TITLE_KEY = "title";
      protected const string AUTO_COLLECT_KEY = "auto_collect";
      protected const string COLLECTED_KEY = "collected";
      protected const string ENTITY_KEY = "entities";
      protected const string START_TIME_KEY = "start_time";
      protected const string END_TIME_KEY = "end_time";
      protected const string VIEWED_KEY = "viewed";
      protected const string PLATFORM_KEY = "platform";
      protected const string REWARD_KEY = "reward_id";
      protected const string ATTACHMENT_ID_KEY = "id";

      #endregion

      /// <summary>
      /// Both field-based constructors chain here through this(), so they start with an empty
      /// attachment dictionary; the JSON constructor instead gets its dictionary from fromJson.
      /// </summary>
      protected MailBase() {
         entities = new Dictionary<string, Attachment>();
      }

      public MailBase(int dataFormat, javax.json.JsonObject json) {
         fromJson(dataFormat, json);
      }

      /// <summary>
      /// The MasterTextItem arguments are turned into plain strings with getText(null) at once, so
      /// only the resolved text is kept in message and subject.
      /// </summary>
      public MailBase(string id, string senderId, string senderName, string senderImage, MasterTextItem message, MasterTextItem subject,
            bool autoCollect, bool collected, long startTime, long endTime, bool viewed, Platform platform) : this() {
         this.id = id;
         this.senderId = senderId;
         this.senderName = senderName;
         this.senderImage = senderImage;
         this.message = message.getText(null);
         this.subject = subject.getText(null);
         this.autoCollect = autoCollect;
         this.collected = collected;
         this.startTime = startTime;
         this.endTime = endTime;
         this.viewed = viewed;
         platformId = platform;
      }

      public MailBase(string id, string senderId, string senderName, string senderImage, string message, string subject,
            bool autoCollect, bool collected, long startTime, long endTime, bool viewed, Platform platform) : this() {
         this.id = id;
         this.senderId = senderId;
         this.senderName = senderName;
         this.senderImage = senderImage;
         this.message = message;
         this.subject = subject;
         this.autoCollect = autoCollect;
         this.collected = collected;
         this.startTime = startTime;
         this.endTime = endTime;
         this.viewed = viewed;
         platformId = platform;
      }

      public string senderId { get; private set; }
      public string senderName { get; private set; }
      public string senderImage { get; private set; }
      public string id { get; private set; }
      public string subject { get; private set; }
      public string message { get; private set; }
      public bool autoCollect { get; private set; }
      public bool collected { get; private set; }
      public bool viewed { get; set; }
      protected Dictionary<string, Attachment> entities { get; set; }
      /// <summary>
      /// Exposes the attachment pairs for reading only; collection changes go through
      /// collectAttachment.
      /// </summary>
      public IEnumerable<KeyValuePair<string, Attachment>> attachments { get { return entities; } }
      public long startTime { get; private set; }
      public long endTime { get; private set; }
      public Platform platformId { get; private set; }

      public javax.json.JsonObjectBuilder toJson() {
         var jObj = GameServerStateBase.getJsonFactory().createObjectBuilder();
         jObj.add(ID_KEY, id);
         jObj.add(SENDER_ID_KEY, senderId);
         jObj.add(SENDER_NAME_KEY, senderName);
         if(string.IsNullOrEmpty(senderImage) == false)
            jObj.add(SENDER_IMAGE_KEY, senderImage);
         // Clients reporting version 9250 or later get message and title as plain strings; older
         // ones get a MasterTextItem object built from the same string in all five text arguments.
         if (Game.GameServerState.Instance.getClientVersion() >= 9250) { 
            jObj.add(MESSAGE_KEY, message);
            jObj.add(TITLE_KEY, subject);
         }
         else {
            var mtiM = new MasterTextItem(0, message, message, message, message, message);
            var mtiS = new MasterTextItem(0, subject, subject, subject, subject, subject);
            jObj.add(MESSAGE_KEY, mtiM.toJson());
            jObj.add(TITLE_KEY, mtiS.toJson());
         }
         jObj.add(AUTO_COLLECT_KEY, autoCollect);
         jObj.add(COLLECTED_KEY, collected);
         jObj.add(START_TIME_KEY, startTime);
         jObj.add(END_TIME_KEY, endTime);
         jObj.add(VIEWED_KEY, viewed);
         jObj.add(PLATFORM_KEY, (int) platformId);
         // Each attachment's dictionary key is added to its own JSON under "id", and fromJson
         // reads it from there to rebuild the dictionary.
         var jAttachements = GameServerStateBase.getJsonFactory().createArrayBuilder();
         foreach (var at in entities) {
            var attachmentObj = at.Value.toJson();
            attachmentObj.add(ATTACHMENT_ID_KEY, at.Key);
            jAttachements.add(attachmentObj);
         }
         jObj.add(ENTITY_KEY, jAttachements);
         return jObj;
      }

      /// <summary>
      /// Overwrites every field; when sender_image is absent senderImage keeps its previous value,
      /// which is null for a mail built through the JSON constructor.
      /// </summary>
      public void fromJson(int dataFormat, javax.json.JsonObject json) {
         id = json.getString(ID_KEY);
         senderId = json.getString(SENDER_ID_KEY);
         senderName = json.getString(SENDER_NAME_KEY);
         if (json.containsKey(SENDER_IMAGE_KEY))
            senderImage = json.getString(SENDER_IMAGE_KEY);
         // Plain strings are tried first; if getString throws, as it does for the older object
         // form written above, both texts are reparsed as MasterTextItem objects, replacing a
         // message that was already read.
         try {
            message = json.getString(MESSAGE_KEY);
            subject = json.getString(TITLE_KEY);
         }
         catch {
            var mtiM = new MasterTextItem(json.getJsonObject(MESSAGE_KEY));
            var mtiS = new MasterTextItem(json.getJsonObject(TITLE_KEY));
            message = mtiM.getText(null);
            subject = mtiS.getText(null);
         }
         autoCollect = json.getBoolean(AUTO_COLLECT_KEY);
         collected = json.getBoolean(COLLECTED_KEY);
         // The times go through getJsonNumber and longValue because they are stored as longs.
         startTime = json.getJsonNumber(START_TIME_KEY).longValue();
         endTime = json.getJsonNumber(END_TIME_KEY).longValue();
         viewed = json.getBoolean(VIEWED_KEY);
         platformId = (Platform) json.getInt(PLATFORM_KEY);
         var jAttachments = json.getJsonArray(ENTITY_KEY);
         entities = new Dictionary<string, Attachment>();
         for (int i = 0; i < jAttachments.size(); i++) {
            var eo = jAttachments.getJsonObject(i);
            var attachement = new Attachment(dataFormat, eo);
            // Dictionary.Add throws if two attachments in the array share the same id.
            entities.Add(eo.getString(ATTACHMENT_ID_KEY), attachement);
         }
      }

      /// <summary>
      /// Throws KeyNotFoundException for an unknown id; check with attachmentExist or
      /// canCollectAttachment first.
      /// </summary>
      public Attachment getAttachment(string id) {
         return entities[id];
      }

      public bool attachmentExist(string id) {
         return entities.ContainsKey(id);
      }

      public bool canCollectAttachment(string id) {
         if (attachmentExist(id) && !entities[id].allCollected)
            return true;
         else
            return false;
      }

      /// <summary>
      /// An unknown id collects nothing and leaves viewed untouched, but the collected check still
      /// runs. Example: attachments A with amount 2 and B with amount 1; collecting A by 2 leaves
      /// collected false, then collecting B by 1 sets it true. collected is only ever set to true
      /// here, never back to false.
      /// </summary>
      public void collectAttachment(string id, int amount) {
         if (attachmentExist(id)) {
            viewed = true;
            var attachment = getAttachment(id);
            if (!attachment.allCollected)
               attachment.collect(amount);
         }
         if (allAttachmentsCollected())
            collected = true;
      }

      /// <summary>
      /// Returns 0 for an unknown id rather than throwing.
      /// </summary>
      public int uncollectedAttachments(string id) {
			if (attachmentExist(id))
				return entities[id].uncollected;
		   return 0;
      }

      /// <summary>
      /// Returns true when the mail has no attachments, so collectAttachment marks such a mail
      /// collected on any call.
      /// </summary>
      public bool allAttachmentsCollected() {
         foreach (var item in entities) {
            if (!item.Value.allCollected) {
               return false;
            }
         }
         return true;
      }
   }

   /// <summary>
   /// Keeps the player's mails in a SortedDictionary keyed by mail id, so enumeration and
   /// serialization follow id order, together with the time of the last auto-collect check.
   /// </summary>
   public class MailboxBase {
      #region SerializationKeys

      protected const string MAIL_KEY = "mail";
      protected const string LAST_CHECKED_AUTO_COLLECT = "last_timestamp";

      #endregion

      protected SortedDictionary<string, Mail> mailDictionary;

      public MailboxBase() {
         lastCheckedAutoCollect = new Game.Shared.ServerTime();
         mailDictionary = new SortedDictionary<string, Mail>();
      }

      /// <summary>
      /// A null JSON gives an empty mailbox and a null mail array is treated as empty; unlike
      /// addMail, Add here throws on a duplicate mail id.
      /// </summary>
      public MailboxBase(int dataFormat, javax.json.JsonObject json) : this() {
         if (json != null) {
            var jMails = json.getJsonArray(MAIL_KEY);
            for (int i = 0; jMails != null && i < jMails.size(); i++) {
               var mo = jMails.getJsonObject(i);
               Mail message = new Mail(dataFormat, mo);
               mailDictionary.Add(message.id, message);
            }
            // Without this key lastCheckedAutoCollect keeps the default ServerTime created by the
            // parameterless constructor.
            if(json.containsKey(LAST_CHECKED_AUTO_COLLECT))
               lastCheckedAutoCollect = new Game.Shared.ServerTime(json.getJsonNumber(LAST_CHECKED_AUTO_COLLECT).longValue());
         }
      }

      public Game.Shared.ServerTime lastCheckedAutoCollect {get;set;}

      public Mail this[string id] {
         get {
            return mailDictionary[id];
         }
      }

      public IEnumerable<Mail> mail { get { return mailDictionary.Values; } }

      public bool containsMailWithID(string id) {
         return mailDictionary.ContainsKey(id);
      }

      /// <summary>
      /// Counts mails whose viewed flag is false; collectAttachment sets that flag, so claiming any
      /// existing attachment also marks the mail as seen.
      /// </summary>
      public int getNewMailCount() {
         int ret = 0;
         foreach (var item in mailDictionary) {
            if (!item.Value.viewed)
               ret++;
         }
         return ret;
      }

      /// <summary>
      /// Uses the indexer, so a mail with an existing id replaces the old one instead of throwing.
      /// </summary>
      public void addMail(Mail m) {
         mailDictionary[m.id] = m;
      }

      /// <summary>
      /// No separate id is written per mail because each mail's own JSON carries it under "key",
      /// which the reading constructor uses as the dictionary key.
      /// </summary>
      public virtual javax.json.JsonObject toJson() {
         var jm = GameServerStateBase.getJsonFactory().createArrayBuilder();
         foreach (var item in mailDictionary) {
            jm.add(item.Value.toJson());
         }
         var jbuilder = GameServerStateBase.getJsonFactory().createObjectBuilder();
         jbuilder.add(MAIL_KEY, jm);
         jbuilder.add(LAST_CHECKED_AUTO_COLLECT, lastCheckedAutoCollect.getLong());
         return jbuilder.build();
      }

      /// <summary>
      /// Looks at attachment counts, not at each mail's collected flag, so a mail with any partly
      /// claimed attachment counts as uncollected.
      /// </summary>
      public bool hasUncollectedMail() {
         foreach (var item in mailDictionary) {
            if (!item.Value.allAttachmentsCollected())
               return true;
         }
         return false;
      }
   }
   /// <summary>
   /// Keeps token rewards in a SortedDictionary keyed by their timestamp as a long, so tokens come
   /// out in time order and two tokens with the same timestamp cannot both be stored.
   /// </summary>
   public class TokenBoxBase {
      #region SerializationKeys

      protected const string TOKEN_KEY = "token";
      protected const string LAST_CHECKED_AUTO_COLLECT = "last_timestamp";

      #endregion

      protected SortedDictionary<long, TokenReward> tokenDictionary;

      public TokenBoxBase() {
         lastCheckedAutoCollect = new Game.Shared.ServerTime();
         tokenDictionary = new SortedDictionary<long, TokenReward>();
      }

      /// <summary>
      /// Same loading pattern as MailboxBase: null JSON or a null token array gives an empty box,
      /// and a repeated timestamp makes Add throw.
      /// </summary>
      public TokenBoxBase(int dataFormat, javax.json.JsonObject json) : this() {
         if (json != null) {
            var jTokens = json.getJsonArray(TOKEN_KEY);
            for (int i = 0; jTokens != null && i < jTokens.size(); i++) {
               var mo = jTokens.getJsonObject(i);
               TokenReward token = new TokenReward(dataFormat, mo);
               tokenDictionary.Add(token.timestamp.getLong(), token);
            }
            if(json.containsKey(LAST_CHECKED_AUTO_COLLECT))
               lastCheckedAutoCollect = new Game.Shared.ServerTime(json.getJsonNumber(LAST_CHECKED_AUTO_COLLECT).longValue());
         }
      }

      public Game.Shared.ServerTime lastCheckedAutoCollect { get; set; }

      /// <summary>
      /// Returns the live dictionary, so changes made by the caller change this box directly.
      /// </summary>
      public SortedDictionary<long, TokenReward> getTokenDictionary() {
        return tokenDictionary;
      }
      
      public TokenReward this[long id] {
         get {
            return tokenDictionary[id];
         }
      }

      public IEnumerable<TokenReward> tokens { get { return tokenDictionary.Values; } }

      public bool containsTokenWithID(long id) {
         return tokenDictionary.ContainsKey(id);
      }

      /// <summary>
      /// Dictionary.Add throws if a token with the same timestamp is already present.
      /// </summary>
      public void addToken(TokenReward m) {
      tokenDictionary.Add(m.timestamp.getLong(), m);
      }

      public virtual javax.json.JsonObject toJson() {
         var jt = GameServerStateBase.getJsonFactory().createArrayBuilder();
         foreach (var item in tokenDictionary) {
            jt.add(item.Value.toJson());
         }
         var jbuilder = GameServerStateBase.getJsonFactory().createObjectBuilder();
         jbuilder.add(TOKEN_KEY, jt);
         jbuilder.add(LAST_CHECKED_AUTO_COLLECT, lastCheckedAutoCollect.getLong());
         return jbuilder.build();
      }
   }
   
   /// <summary>
   /// A granted entity id and count, stamped with a ServerTime that also serves as its key in
   /// TokenBoxBase.
   /// </summary>
   public class TokenReward {
      #region Serialization

      protected const string TIMESTAMP_KEY = "time";
      protected const string ENTITY_KEY = "entity";
      protected const string COUNT_KEY = "count";

      #endregion

      public Game.Shared.ServerTime timestamp;
      public int entityId;
      public int count;
    
      protected TokenReward() {

      }

      public TokenReward(int dataFormat, javax.json.JsonObject json) {
         fromJson(dataFormat, json);
      }

      public TokenReward(Game.Shared.ServerTime timestamp, int id, int count) {
         this.timestamp = timestamp;
         this.entityId = id;
         this.count = count;
      }
      
      public javax.json.JsonObjectBuilder toJson() {
         var b = GameServerStateBase.getJsonFactory().createObjectBuilder();
         // The timestamp writes itself under "time" through ServerTime, and fromJson reads it back
         // with the matching ServerTime constructor.
         timestamp.SaveToJson(TIMESTAMP_KEY, b);
         b.add(ENTITY_KEY, entityId);
         b.add(COUNT_KEY, count);
         return b;
      }

      public void fromJson(int dataFormat, javax.json.JsonObject json) {
         timestamp = new Game.Shared.ServerTime(TIMESTAMP_KEY, json);
         entityId = json.getInt(ENTITY_KEY); 
         count = json.getInt(COUNT_KEY);
      }
  
   }
}
