/**
 *  type Offer 
 *  brief This class represent an entity offer (coupon).
 */
using System;
using System.Collections.Generic;

using Game.Shared;
using UnityEngine;
using OdinExtensions;
using javax.json;

using Sirenix.OdinInspector;

namespace Game.Shared
{
    public class Offer : ScriptableObject, DatabaseIDHolder
    {
        public enum CouponType
        {
            GOLD_MULTIPLIER = 0,
            DIAMOND_MULTIPLIER,
            XP_MULTIPLIER,
            TIME_MULTIPLIER,
            RARE_MULTIPLIER,
            REQUIREMENTS_MULTIPLIER,

            // Names the store screens use: coin packs take the gold multiplier, and diamond
            // (cash) packs the diamond multiplier.
            COOKIES = GOLD_MULTIPLIER,
            STORE_COINS = GOLD_MULTIPLIER,
            TYPE_COINS = GOLD_MULTIPLIER,
            DIAMONDS = DIAMOND_MULTIPLIER,
            STORE_CASH = DIAMOND_MULTIPLIER,
            TYPE_DIAMONDS = DIAMOND_MULTIPLIER
        }
        
        public const string VERSION_KEY = "versionCode";
        public const string NAME_KEY = "name"; public const string ID_KEY = "id";
        public const string GOLD_MOD_KEY = "gold";
        public const string DIAMOND_MOD_KEY = "diamond";
        public const string XP_MOD_KEY = "xp";
        public const string RARE_MOD_KEY = "rare";
        public const string TIME_MOD_KEY = "time";
        public const string REQUIREMENTS_MOD_KEY = "requirements";
        public const string PIGGYBANK_MOD_KEY = "piggy";
        public const string VALIDTIME_KEY = "validTime";
        public const string CAN_SHOW_TOAST_KEY = "canShowToast";
        public const string TOAST_DURATION_KEY = "toastDuration";
        public const string SHOW_OPTIONS_KEY = "toastShowOptions";
        public const string SHOW_ALWAYS_KEY = "showAlways";
        public const string COMMAND_LIST_KEY = "commandList";
        public const string PLATFORMS_KEY = "platforms";
        public const string CLIENTVERSIONS_KEY = "clientVersions";
        public const string VALIDSTRINGS_KEY = "validStrings";
        public const string VALID_ENTITIES_KEY = "validEntities";
        public const string VALID_ISLANDS_KEY = "validIslands";
        public const string REPRESENTATIVE_ENTITY_KEY = "entity";
        public const string MANUAL_KEY = "manual";
        public const string DISABLED_KEY = "disabled";
        public const string BONUS_ITEMS_KEY = "bonusItems";

        /// required  only server (so we can create offer for almost ANY command)
        [ShowInInspector, ShowIf("showGenericInspector", true)]
        [SerializeField, LabelText("Applicable Commands"), CommandChooser]
        public List<int> commands;

        [ShowInInspector, SerializeField, ReadOnly, PropertyOrder(-1000)]
        protected int databaseId;
        public virtual int getDatabaseID(RNG rng)
        {
            return databaseId;
        }

        public virtual int getDatabaseID()
        {
            return databaseId;
        }

        public void setDatabaseID(int id)
        {
            databaseId = id;
        }


        [ShowInInspector, SerializeField, EntityField(null), TabGroup("Optional")]
        protected int representativeEntity;

        [ShowInInspector, SerializeField]
        protected bool manual;

        [ShowInInspector, SerializeField]
        protected bool disabled;

        [SerializeField, ShowInInspector, PropertyOrder(1), FoldoutGroup("Toast"), TabGroup("Optional")]
        public bool canShowToast;

        [SerializeField, ShowInInspector, PropertyOrder(2), FoldoutGroup("Toast"), TabGroup("Optional")]
        public bool showAlways;

        [SerializeField, ShowInInspector, PropertyOrder(10), FoldoutGroup("Toast"), TabGroup("Optional")]
        public long toastDuration;

        [ShowInInspector, PropertyOrder(9), FoldoutGroup("Toast"), LabelText("Show Options"), TabGroup("Optional")]
        protected ShowOptions WhenToShow
        {
            get { return (ShowOptions)Enum.ToObject(typeof(ShowOptions), showOptions); }
            set { showOptions = (int)value; }
        }
        public int showOptions;


        [Flags]
        public enum ShowOptions
        {
            None = 0,
            Startup = 1,
            IslandSwitch = 1 << 1,
            ResumeGame = 1 << 2
        }

        [System.Serializable]
        public class VersionRange
        {
            [SerializeField, HideInInspector]
            public int minVersion;
            [SerializeField, HideInInspector]
            public int maxVersion;

            public VersionRange()
            {
            }

            public VersionRange(int min, int max)
            {
                minVersion = min;
                maxVersion = max;
            }

            [ShowInInspector]
            public int MinVersion
            {
                get { return minVersion; }
                set
                {
                    minVersion = value;
                    if (maxVersion < minVersion)
                        maxVersion = minVersion;
                }
            }

            [ShowInInspector]
            public int MaxVersion
            {
                get { return maxVersion; }
                set
                {
                    maxVersion = value;
                    if (minVersion > maxVersion)
                        minVersion = maxVersion;
                }
            }
        }

        [SerializeField, ShowInInspector, FoldoutGroup("Restrictions"), TabGroup("Optional")]
        protected List<VersionRange> clientVersions;

        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Restrictions")]
        [SerializeField]
        protected List<string> validStrings;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Restrictions")]
        [SerializeField, EntityField(null)]
        protected List<int> validEntities;
        [ShowInInspector, ShowIf("showEntitySaleInspector", true), FoldoutGroup("Restrictions")]
        [SerializeField, EntityField(typeof(IslandStatic))]
        protected List<int> validIslands;

        [ShowInInspector, SerializeField, LabelText("Time Range"), Expandable(true, true), TabGroup("General")]
        private EventTimer validTime = new EventTimer();
        public EventTimer PersonalValidTime { get { return getPrsonalTimer(); } }

        public EventTimer RawValidTime { get { return validTime; } }

        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int goldMultiplier = 100;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int diamondMultiplier = 100;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int xpMultiplier = 100;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int rareMultiplier = 100;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int timeMultiplier = 100;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int requirementsMultiplier = 100;
        [ShowInInspector, ShowIf("showGenericInspector", true), FoldoutGroup("Multipliers")]
        [SerializeField]
        protected int piggybankMultiplier = 100;


        /// When this coupon gets redeemed, the character will receive these drops.
        [ShowInInspector]
        [OdinExtensions.Expandable]
        [SerializeField]
        protected List<LootBagStatic> bonusItems = new List<LootBagStatic>();

        [SerializeField, HideInInspector]
        protected List<string> platforms = new List<string>() { "ios", "android", "amazon", "PC" };

        public Offer()
        {
        }

        public Offer(int dataFormat, JsonObject json)
        {
            fromJson(dataFormat, json);
        }

        public void fromJson(int dataFormat, JsonObject json)
        {
            if (json.containsKey(NAME_KEY))
            {
                name = json.getString(NAME_KEY);
            }
            else
            {
                name = "null";
            }
            databaseId = json.getInt(ID_KEY);
            goldMultiplier = json.getInt(GOLD_MOD_KEY);
            diamondMultiplier = json.getInt(DIAMOND_MOD_KEY);
            xpMultiplier = json.getInt(XP_MOD_KEY);
            rareMultiplier = json.getInt(RARE_MOD_KEY);
            timeMultiplier = json.getInt(TIME_MOD_KEY);
            validTime = new EventTimer(dataFormat, json.getJsonObject(VALIDTIME_KEY));
            requirementsMultiplier = json.getInt(REQUIREMENTS_MOD_KEY);

            if (json.containsKey(PIGGYBANK_MOD_KEY))
                piggybankMultiplier = json.getInt(PIGGYBANK_MOD_KEY);
            else
                piggybankMultiplier = 100;

            representativeEntity = 0;
            if (json.containsKey(REPRESENTATIVE_ENTITY_KEY))
            {
                representativeEntity = json.getInt(REPRESENTATIVE_ENTITY_KEY);
            }
            if (json.containsKey(MANUAL_KEY))
            {
                manual = json.getBoolean(MANUAL_KEY);
            }
            if (json.containsKey(DISABLED_KEY))
            {
                disabled = json.getBoolean(DISABLED_KEY);
            }
            if (json.containsKey(BONUS_ITEMS_KEY))
            {
                bonusItems = LootBagStatic.jsonArrayToList(dataFormat, json.getJsonArray(BONUS_ITEMS_KEY));
            }

            if (json.containsKey(CAN_SHOW_TOAST_KEY))
            {
                canShowToast = json.getBoolean(CAN_SHOW_TOAST_KEY);
            }
            if (json.containsKey(TOAST_DURATION_KEY))
            {
                toastDuration = json.getInt(TOAST_DURATION_KEY);
            }
            if (json.containsKey(SHOW_OPTIONS_KEY))
            {
                showOptions = json.getInt(SHOW_OPTIONS_KEY);
            }
            if (json.containsKey(SHOW_ALWAYS_KEY))
            {
                showAlways = json.getBoolean(SHOW_ALWAYS_KEY);
            }
            commands = new List<int>();
            if (json.containsKey(COMMAND_LIST_KEY))
            {
                JsonArray arr = json.getJsonArray(COMMAND_LIST_KEY);
                for (int i = 0; i < arr.size(); ++i)
                {
                    commands.Add(arr.getInt(i));
                }
            }

            if (json.containsKey(PLATFORMS_KEY))
            {
                platforms = new List<string>();
                JsonArray arr = json.getJsonArray(PLATFORMS_KEY);
                for (int i = 0; i < arr.size(); ++i)
                {
                    platforms.Add(arr.getString(i));
                }
            }
            if (json.containsKey(CLIENTVERSIONS_KEY))
            {
                clientVersions = new List<VersionRange>();
                JsonArray arr = json.getJsonArray(CLIENTVERSIONS_KEY);
                for (int i = 0; i < arr.size(); i += 2)
                {
                    clientVersions.Add(new VersionRange(arr.getInt(i), arr.getInt(i + 1)));
                }
            }

            if (json.containsKey(VALIDSTRINGS_KEY))
            {
                validStrings = new List<string>();
                JsonArray arr = json.getJsonArray(VALIDSTRINGS_KEY);
                for (int i = 0; i < arr.size(); ++i)
                {
                    validStrings.Add(arr.getString(i));
                }
            }
            if (json.containsKey(VALID_ENTITIES_KEY))
            {
                validEntities = new List<int>();
                JsonArray arr = json.getJsonArray(VALID_ENTITIES_KEY);
                for (int i = 0; i < arr.size(); ++i)
                {
                    validEntities.Add(arr.getInt(i));
                }
            }
            if (json.containsKey(VALID_ISLANDS_KEY))
            {
                validIslands = new List<int>();
                JsonArray arr = json.getJsonArray(VALID_ISLANDS_KEY);
                for (int i = 0; i < arr.size(); ++i)
                {
                    validIslands.Add(arr.getInt(i));
                }
            }
        }
        public JsonObjectBuilder toJson()
        {
            JsonObjectBuilder ob = GameServerStateBase.getJsonFactory().createObjectBuilder()
                .add(ID_KEY, databaseId)
                .add(NAME_KEY, name)
                .add(GOLD_MOD_KEY, goldMultiplier)
                .add(DIAMOND_MOD_KEY, diamondMultiplier)
                .add(XP_MOD_KEY, xpMultiplier)
                .add(RARE_MOD_KEY, rareMultiplier)
                .add(TIME_MOD_KEY, timeMultiplier)
                .add(VALIDTIME_KEY, validTime.toJson())
                .add(REQUIREMENTS_MOD_KEY, requirementsMultiplier)
                .add(PIGGYBANK_MOD_KEY, piggybankMultiplier)
                .add(CAN_SHOW_TOAST_KEY, canShowToast)
                .add(TOAST_DURATION_KEY, toastDuration)
                .add(SHOW_OPTIONS_KEY, showOptions)
                .add(SHOW_ALWAYS_KEY, showAlways)
                ;

            if (representativeEntity != 0)
            {
                ob.add(REPRESENTATIVE_ENTITY_KEY, representativeEntity);
            }

            if (manual)
                ob.add(MANUAL_KEY, manual);

            if (disabled)
                ob.add(DISABLED_KEY, disabled);

            if (bonusItems != null && bonusItems.Count > 0)
            {
                ob.add(BONUS_ITEMS_KEY, LootBagStatic.listToJsonArray(bonusItems));
            }

            JsonArrayBuilder ab = GameServerStateBase.getJsonFactory().createArrayBuilder();
            if (commands != null)
            {
                for (int i = 0; i < commands.Count; ++i)
                {
                    ab.add(commands[i]);
                }
            }
            ob.add(COMMAND_LIST_KEY, ab);


            if (platforms != null)
            {
                JsonArrayBuilder arrayList = GameServerStateBase.getJsonFactory().createArrayBuilder();

                for (int i = 0; i < platforms.Count; ++i)
                {
                    arrayList.add(platforms[i]);
                }
                ob.add(PLATFORMS_KEY, arrayList);
            }

            if (clientVersions != null)
            {
                JsonArrayBuilder arrayList = GameServerStateBase.getJsonFactory().createArrayBuilder();

                for (int i = 0; i < clientVersions.Count; ++i)
                {
                    arrayList.add(clientVersions[i].minVersion);
                    arrayList.add(clientVersions[i].maxVersion);
                }
                ob.add(CLIENTVERSIONS_KEY, arrayList);
            }

            if (validStrings != null)
            {
                JsonArrayBuilder arrayList = GameServerStateBase.getJsonFactory().createArrayBuilder();

                for (int i = 0; i < validStrings.Count; ++i)
                {
                    arrayList.add(validStrings[i]);
                }
                ob.add(VALIDSTRINGS_KEY, arrayList);
            }

            if (validEntities != null)
            {
                JsonArrayBuilder arrayList = GameServerStateBase.getJsonFactory().createArrayBuilder();

                for (int i = 0; i < validEntities.Count; ++i)
                {
                    arrayList.add(validEntities[i]);
                }
                ob.add(VALID_ENTITIES_KEY, arrayList);
            }

            if (validIslands != null)
            {
                JsonArrayBuilder arrayList = GameServerStateBase.getJsonFactory().createArrayBuilder();

                for (int i = 0; i < validIslands.Count; ++i)
                {
                    arrayList.add(validIslands[i]);
                }
                ob.add(VALID_ISLANDS_KEY, arrayList);
            }

            return ob;
        }

        public static JsonArray dictToJsonArray(SortedDictionary<int, Offer> list)
        {
            JsonArrayBuilder result = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (var entry in list.Values)
            {
                result.add(entry.toJson());
            }

            return result.build();
        }


        public static SortedDictionary<int, Offer> jsonArrayToDict(int dataFormat, JsonArray contents)
        {
            SortedDictionary<int, Offer> result = new SortedDictionary<int, Offer>();
            for (int i = 0; i < contents.size(); ++i)
            {
                Offer conversion = null;
                conversion = CreateInstance<Offer>();
                conversion.fromJson(dataFormat, contents.getJsonObject(i));
                result.Add(conversion.databaseId, conversion);
            }
            return result;
        }

        protected virtual bool applies(int commandId)
        {
            for (int i = 0; commands != null && i < commands.Count; ++i)
            {
                if (commands[i] == commandId)
                    return true;
            }
            return false;
        }

        private EventTimer getPrsonalTimer()
        {
            EventTimer result = new EventTimer(validTime.startTime(), validTime.endTime());
            if (getRepresentativeEntity() != null && getRepresentativeEntity() is TokenStatic)
            {
                TokenStatic token = getRepresentativeEntity() as TokenStatic;
                TimeStampEntity time = GameServerState.Instance.getActivePlayer().getInventory().hasTimeStamp(token.timeStamp);
                if (time != null)
                {
                    if (time.getTime().isAfter(result.startTime()))
                    {
                        result.internalSetStartTime(time.getTime());
                    }

                    if (time.getTime().isValid() && token.duration.isValid())
                    {
                        ServerTime modifiedEndTime = new ServerTime(time.getTime().getLong() + token.duration.getLong());
                        if (!result.endTime().isValid() || result.endTime().isAfter(modifiedEndTime))
                        {
                            result.internalSetEndTime(modifiedEndTime);
                        }
                    }
                }
            }
            return result;
        }

        public bool isDefaultOffer()
        {
            return databaseId == GameServerState.Instance.getStaticData().getPlayerStaticState().getDefaultOfferId();
        }

        public virtual bool applies(Game.Shared.Command.ServerCommand command)
        {
            return applies(command, 0);
        }

        public virtual bool applies(Game.Shared.Command.ServerCommand command, int grace)
        {
            bool result = true;
            result &= validTime.isActiveAt(command.When, grace);

            if (result) // short circut evaluation
                result &= (applies(command.commandType()) || isDefaultOffer());

            if (GameServerState.Instance.getClientVersion() >= 8150)
            {
                if (result) // short circut evaluation
                    result &= isSupportedOnClient(GameServerState.Instance.getClientVersion()) && isOnPlatform(GameServerState.Instance.getPlatform());

                if (result && validStrings != null && validStrings.Count > 0)
                {
                    List<string> strings = command.getTargetStrings();
                    bool value = false;
                    for (int s = 0; strings != null && !value && s < strings.Count; ++s)
                    {
                        string target = strings[s];
                        for (int i = 0; !value && i < validStrings.Count; ++i)
                        {
                            value |= string.IsNullOrEmpty(target) || validStrings[i].Equals(target);
                        }
                    }
                    result &= value;
                }
                if (result && validEntities != null && validEntities.Count > 0)
                {
                    List<int> entities = command.getTargetEntityIDs();
                    bool value = false;
                    for (int s = 0; entities != null && !value && s < entities.Count; ++s)
                    {
                        int target = entities[s];
                        for (int i = 0; !value && i < validEntities.Count; ++i)
                        {
                            value |= validEntities[i] == target;
                        }
                    }
                    result &= value;
                }
                if (result && validIslands != null && validIslands.Count > 0)
                {
                    int validIslandId = command.getTargetIslandId();
                    bool value = validIslandId == -1 || validIslandId == GameServerStateBase.limboIsland().getDatabaseID();
                    for (int i = 0; !value && i < validIslands.Count; ++i)
                    {
                        value |= validIslands[i] == validIslandId;
                    }
                    result &= value;
                }

                if (result && representativeEntity != 0)
                {
                    result &= GameServerState.Instance.getActivePlayer().getInventory().count(representativeEntity) > 0;
                }

                if (result && getRepresentativeEntity() != null && getRepresentativeEntity() is TokenStatic)
                {
                    TokenStatic token = getRepresentativeEntity() as TokenStatic;
                    TimeStampEntity time = GameServerState.Instance.getActivePlayer().getInventory().hasTimeStamp(token.timeStamp);
                    if (time != null)
                    {
                        result &= command.When.isEqualOrAfter(time.getTime());
                        result &= !token.duration.isValid() || time.getTime().elapsedTime(command.When) < token.duration.getLong();
                    }
                }
            }
            return result;
        }

        public int applyModGoldUp(int val)
        {
            return val * goldMultiplier / 100;
        }
        public int applyModGoldDown(int val)
        {
            return val * 100 / goldMultiplier;
        }
        public int applyModDiamondUp(int val)
        {
            return val * diamondMultiplier / 100;
        }
        public int applyModDiamondDown(int val)
        {
            return val * 100 / diamondMultiplier;
        }
        public long applyModXpUp(long val)
        {
            return val * xpMultiplier / 100;
        }

        public int applyModTimeDown(int val)
        {
            return val * 100 / timeMultiplier;
        }
        public int applyModTimeUp(int val)
        {
            return val * timeMultiplier / 100;
        }
        public double getModTime()
        {
            return timeMultiplier / 100.0;
        }

        public int applyPiggybankUp(int val)
        {
            return val * piggybankMultiplier / 100;
        }

        public List<string> ValidStrings
        {
            get { return validStrings; }
        }

        public bool isOnPlatform(string platform)
        {
            if (platforms == null)
                return true;

            foreach (string str in platforms)
            {
                if (str.Equals(platform))
                {
                    return true;
                }
            }
            return false;
        }

        public bool isSupportedOnClient(int clientVersion)
        {
            if (clientVersions == null || clientVersions.Count == 0)
                return true;

            foreach (VersionRange range in clientVersions)
            {
                if (clientVersion >= range.minVersion && clientVersion <= range.maxVersion)
                    return true;
            }
            return false;
        }

        public bool isManualOnly()
        {
            return manual;
        }

        public bool isDisabled()
        {
            return disabled;
        }

        public List<LootBagStatic> getBonusItems()
        {
            return bonusItems;
        }

        public EntityStatic getRepresentativeEntity()
        {
            if (representativeEntity == 0)
                return null;

            return GameServerState.Instance.getStaticData().getItemByID(representativeEntity);
        }

        public bool hasValidEntity(int databaseId)
        {
            return validEntities != null && validEntities.Contains(databaseId);
        }
    }
}
