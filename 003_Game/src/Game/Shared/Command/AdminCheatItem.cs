/*
 * Serializes an admin command, code 3002 and name "admin_add_item", that carries a user ID, a
 * note, a mail string, a gift flag and a list of GiftItem entries. buildJson writes the gift list
 * through listToJsonArray, and fromJson rebuilds it with jsonArrayToList, so these two helpers fix
 * the JSON form of each gift. checkValidity is inherited from AdminCommand, and internalProcess
 * leaves player state untouched.
 */
using System.Collections.Generic;

using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminCheatItem : AdminCommand
    {
        public const int commandCode = 3002;

        protected string userId;
        protected string note;
        protected bool isGift;
        protected string mail;
        protected List<GiftItem> gifts;

        public AdminCheatItem()
            : base()
        {
        }

        /// <summary>
        /// isGift defaults to false and mail to the empty string, so a command built here has a
        /// value for both keys that buildJson writes.
        /// </summary>
        public AdminCheatItem(string userId, ServerTime when, List<GiftItem> gifts, string note, bool isGift = false, string mail = "")
            : base(when)
        {
            this.userId = userId;
            this.gifts = gifts;
            this.isGift = isGift;
            this.note = note;
            this.mail = mail;
        }

        public override int commandType() { return commandCode; }

        public override string commandName() { return "admin_add_item"; }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder commandData = base.buildJson();

            commandData.add(USER_KEY, userId);
            commandData.add("note", note);
            commandData.add("mail", mail);
            commandData.add(IS_GIFT_KEY, isGift);
            commandData.add(GIFT_LIST_KEY, listToJsonArray(gifts));

            return commandData;
        }

        /// <summary>
        /// userId and isGift are read without checks, but note, mail and the gift list are read
        /// only when their keys exist. A missing key therefore leaves that field as it was, which
        /// is null on a command made with the parameterless constructor.
        /// </summary>
        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            userId = json.getString(USER_KEY);
            isGift = json.getBoolean(IS_GIFT_KEY);
            if (json.containsKey("note"))
                note = json.getString("note");
            if (json.containsKey("mail"))
                mail = json.getString("mail");
            if (json.containsKey(GIFT_LIST_KEY))
                gifts = jsonArrayToList(json.getJsonArray(GIFT_LIST_KEY));
        }

        /// <summary>
        /// Turns each GiftItem into one JSON object holding its id, dbId, amount, islandId and lvl
        /// under fixed keys, in list order. An empty list gives an empty array. jsonArrayToList
        /// reads the same keys back, so the two methods must change together.
        /// </summary>
        public static JsonArray listToJsonArray(List<GiftItem> gifts)
        {
            JsonArrayBuilder items = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (GiftItem obj in gifts)
            {
              JsonObjectBuilder itemObject = GameServerStateBase.getJsonFactory().createObjectBuilder();
              itemObject.add(GIFT_KEY, obj.id);
              itemObject.add(STATIC_ID_KEY, obj.dbId);
              itemObject.add(COUNT_KEY, obj.amount);
              itemObject.add(ISLAND_ID_KEY, obj.islandId);
              itemObject.add(ENTITY_LEVEL_KEY, obj.lvl);

              items.add(itemObject.build());
            }

            return items.build();
        }

        /// <summary>
        /// Reads the elements by index in array order and fills one GiftItem per element. No key is
        /// checked first, and javax.json getters throw when a requested key is absent, so every
        /// element needs all five keys.
        /// </summary>
        public static List<GiftItem> jsonArrayToList(JsonArray giftArr)
        {
            List<GiftItem> gifts = new List<GiftItem>();
            
            for (int i = 0; i < giftArr.size(); i++)
            {
                JsonObject itemObject = giftArr.getJsonObject(i);

                GiftItem obj = new GiftItem();
                obj.id = itemObject.getString(GIFT_KEY);
                obj.dbId = itemObject.getInt(STATIC_ID_KEY);
                obj.amount = itemObject.getInt(COUNT_KEY);
                obj.islandId = itemObject.getInt(ISLAND_ID_KEY);
                obj.lvl = itemObject.getInt(ENTITY_LEVEL_KEY);

                gifts.Add(obj);
            }

            return gifts;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
        }
    }
}
