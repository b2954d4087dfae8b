/*
 * Holds the local settings in private fields with defaults, exposes them through getters and Set
 * methods, and round-trips them through one JSON object built with GameServerState's JSON factory.
 * Each setter writes its field and then calls setDirtyLocal on GameServerState.Instance, so that
 * instance must exist before any setter runs. Two nested classes own their own slices:
 * CameraSettings stores one island's view as integer thousandths, and NotificationPreferences
 * keeps a key-to-flag map with its own change event. LoadFromJson changes only what the given
 * object contains, and it needs the static data already loaded to turn saved ids back into
 * entities.
 */
using System.Collections.Generic;
using Game;
using Game.Shared;
using javax.json;
using UnityEngine;

namespace Options
{
    /// <summary>
    /// The player's local settings, kept beside the save in the options file (GameServerState
    /// writes toJson under its options key and hands the same object back to LoadFromJson). Every
    /// Set method marks the local data dirty so GameServerState saves it; a missing key on load
    /// keeps the default.
    /// </summary>
    public class PlayerOptions
    {
        /// <summary>
        /// These are the key names in the saved options object. Renaming one leaves the value saved
        /// under the old name unread, so that setting falls back to its default on the next load.
        /// </summary>
        private const string MUTE_AMBIENCE_KEY = "mute_ambience";
        private const string PUSH_NOTIFICATIONS_KEY = "push_notifications";
        private const string CONTEXT_BAR_OPEN_KEY = "context_bar_open";
        private const string FIELD_OF_VIEW_KEY = "field_of_view";
        private const string RATE_LEVEL_KEY = "rate_level";
        private const string RATE_REVISION_KEY = "rate_revision";
        private const string DECORATION_HINT_KEY = "decoration_hint";
        private const string REMOVE_OBSTACLE_CONFIRMATION_KEY = "remove_obstacle_confirmation";
        private const string LAST_VIEWED_ENTITY_TYPE_KEY = "last_viewed_entity_type";
        private const string NEW_ENTITIES_KEY = "new_entities";
        private const string CAMERA_SETTINGS_KEY = "camera_settings";
        private const string NOTIFICATION_PREFS_KEY = "notification_prefs";

        /// <summary>
        /// Carries no arguments; listeners read NewEntities again to see what changed.
        /// </summary>
        public delegate void NewEntitiesChangedDelegate();

        /// <summary>
        /// Raised when an entity is marked new or no longer new.
        /// </summary>
        public event NewEntitiesChangedDelegate NewEntitesChanged;

        /// <summary>
        /// Where the camera looked on one island and how far it was zoomed. A zoom of 0 means no
        /// view was saved for the island.
        /// </summary>
        public class CameraSettings
        {
            /// <summary>
            /// These are keys inside each element of the camera_settings array, not in the
            /// top-level options object.
            /// </summary>
            private const string ISLAND_KEY = "island";
            private const string X_KEY = "x";
            private const string Y_KEY = "y";
            private const string Z_KEY = "z";
            private const string ZOOM_KEY = "zoom";

            public Vector3 position;
            public float zoom;

            /// <summary>
            /// Leaves position at the origin and zoom at 0, the marker getIslandCameraSettings
            /// returns for an island with nothing saved.
            /// </summary>
            public CameraSettings()
            {
            }

            public CameraSettings(Vector3 position, float zoom)
            {
                this.position = position;
                this.zoom = zoom;
            }

            /// <summary>
            /// Position and zoom are stored as integer thousandths, since the JSON holds no
            /// fractions.
            /// </summary>
            public JsonObject toJson(int islandId)
            {
                // Each value is multiplied by 1000 and rounded to the nearest int. For example, x
                // 1.2346 gives 1234.6, stored as 1235 and read back as 1.235, so precision finer
                // than a thousandth is lost.
                return GameServerState.getJsonFactory().createObjectBuilder()
                    .add(ISLAND_KEY, islandId)
                    .add(X_KEY, Mathf.RoundToInt(position.x * 1000f))
                    .add(Y_KEY, Mathf.RoundToInt(position.y * 1000f))
                    .add(Z_KEY, Mathf.RoundToInt(position.z * 1000f))
                    .add(ZOOM_KEY, Mathf.RoundToInt(zoom * 1000f))
                    .build();
            }

            /// <summary>
            /// Reads only the island id, which LoadFromJson uses as the dictionary key for this
            /// element.
            /// </summary>
            public static int islandOf(JsonObject json)
            {
                return json.getInt(ISLAND_KEY);
            }

            public static CameraSettings fromJson(JsonObject json)
            {
                // Dividing the stored int by 1000f gives a float again; for example, 1235 becomes
                // 1.235 and a stored zoom of 0 reads back as 0.
                Vector3 position = new Vector3(json.getInt(X_KEY) / 1000f, json.getInt(Y_KEY) / 1000f, json.getInt(Z_KEY) / 1000f);
                return new CameraSettings(position, json.getInt(ZOOM_KEY) / 1000f);
            }
        }

        /// <summary>
        /// Which in-world notification icons the player wants to see, by key. A key never set is
        /// on.
        /// </summary>
        public class NotificationPreferences
        {
            /// <summary>
            /// GetKeys hands out this same array instance on every call, not a copy.
            /// </summary>
            private static readonly string[] keys = new string[] { "CRAFTING", "ORDER_READY", "MAIL", "BULLETIN_BOARD", "MONSTER_BONUS", "COIN_COLLECT" };

            public delegate void NotificationPrefsUpdatedDelegate(string key, bool enabled);

            /// <summary>
            /// Raised after SetPref changes a preference.
            /// </summary>
            public event NotificationPrefsUpdatedDelegate OnNotificationPrefsUpdated;

            /// <summary>
            /// Holds only keys that were set or loaded; GetPref treats any other key as on.
            /// </summary>
            private Dictionary<string, bool> prefs = new Dictionary<string, bool>();

            public static string[] GetKeys()
            {
                return keys;
            }

            public bool GetPref(string key)
            {
                bool enabled;
                // The null check means a null key answers true instead of reaching TryGetValue.
                if (key != null && prefs.TryGetValue(key, out enabled))
                {
                    return enabled;
                }
                return true;
            }

            public void SetPref(string key, bool enabled)
            {
                // A null key makes the dictionary indexer throw ArgumentNullException here, before
                // anything is marked dirty or raised.
                prefs[key] = enabled;
                // Unlike SetEntityNew, this marks the data dirty and raises the event even when
                // the value did not change.
                GameServerState.Instance.setDirtyLocal();
                if (OnNotificationPrefsUpdated != null)
                {
                    OnNotificationPrefsUpdated(key, enabled);
                }
            }

            public JsonObject toJson()
            {
                JsonObjectBuilder json = GameServerState.getJsonFactory().createObjectBuilder();
                // Writes only stored preferences, so a key never set stays absent from the file
                // and still reads as on after a reload.
                foreach (KeyValuePair<string, bool> pref in prefs)
                {
                    json.add(pref.Key, pref.Value);
                }
                return json.build();
            }

            public void LoadFromJson(JsonObject json)
            {
                // Clearing first means a key missing from the saved object reverts to on rather
                // than keeping its value from before the load.
                prefs.Clear();
                foreach (object key in json.obj.Keys)
                {
                    prefs[(string)key] = json.getBoolean((string)key);
                }
            }
        }

        /// <summary>
        /// These initial values are the defaults; LoadFromJson keeps each one whose key is missing
        /// from the file.
        /// </summary>
        private bool muteAmbience = false;
        private bool pushNotificationsEnabled = true;
        private bool contextBarOpen = true;
        private int fieldOfView = 30;
        private bool decorationHintAcknowledged = false;
        private bool removeObstacleConfirmation = true;
        private EntityType lastViewedEntityType = EntityType.MONSTER;
        private List<EntityStatic> newEntities = new List<EntityStatic>();
        /// <summary>
        /// Keyed by island id, so each island keeps one entry and a later set replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<int, CameraSettings> islandCameraSettings = new Dictionary<int, CameraSettings>();
        private NotificationPreferences notificationPreferences = new NotificationPreferences();

        public PlayerOptions()
        {
        }

        public bool MuteAmbience
        {
            get { return muteAmbience; }
        }

        public bool PushNotificationsEnabled
        {
            get { return pushNotificationsEnabled; }
        }

        public bool ContextBarOpen
        {
            get { return contextBarOpen; }
        }

        public int FieldOfView
        {
            get { return fieldOfView; }
        }

        public bool DecorationHintAcknowledged
        {
            get { return decorationHintAcknowledged; }
        }

        public bool RemoveObstacleConfirmation
        {
            get { return removeObstacleConfirmation; }
        }

        public EntityType LastViewedEntityType
        {
            get { return lastViewedEntityType; }
        }

        /// <summary>
        /// The level at which the player was last asked to rate the game.
        /// </summary>
        public int RateLevel { get; set; }

        /// <summary>
        /// The client revision the player was last asked to rate; the ask is not repeated for it.
        /// </summary>
        public int RateRevision { get; set; }

        /// <summary>
        /// Entities unlocked but not yet looked at; the store and context bar badge them.
        /// </summary>
        public List<EntityStatic> NewEntities
        {
            // This is the live list itself. Editing it directly neither marks the data dirty nor
            // raises NewEntitesChanged; only SetEntityNew does both.
            get { return newEntities; }
        }

        public void SetMuteAmbience(bool mute)
        {
            muteAmbience = mute;
            GameServerState.Instance.setDirtyLocal();
        }

        public void SetPushNotificationsEnabled(bool enabled)
        {
            pushNotificationsEnabled = enabled;
            GameServerState.Instance.setDirtyLocal();
        }

        public void SetContextBarState(bool open)
        {
            contextBarOpen = open;
            GameServerState.Instance.setDirtyLocal();
        }

        public void SetFieldOfView(int fov)
        {
            fieldOfView = fov;
            GameServerState.Instance.setDirtyLocal();
        }

        public void SetDecorationHintAcknowledged(bool acknowledged)
        {
            decorationHintAcknowledged = acknowledged;
            GameServerState.Instance.setDirtyLocal();
        }

        public void SetRemoveObstacleConfirmation(bool confirm)
        {
            removeObstacleConfirmation = confirm;
            GameServerState.Instance.setDirtyLocal();
        }

        public void SetLastViewedEntityType(EntityType type)
        {
            lastViewedEntityType = type;
            GameServerState.Instance.setDirtyLocal();
        }

        /// <summary>
        /// Adds the entity to or removes it from NewEntities and raises NewEntitesChanged when the
        /// list changed.
        /// </summary>
        public void SetEntityNew(EntityStatic entity, bool isNew)
        {
            bool changed;
            if (isNew)
            {
                // The Contains check keeps duplicates out, so marking an entity that is already
                // new changes nothing, marks nothing dirty and raises nothing.
                changed = !newEntities.Contains(entity);
                if (changed)
                {
                    newEntities.Add(entity);
                }
            }
            else
            {
                // Remove returns false when the entity is not in the list, so unmarking an entity
                // that is not new raises no event.
                changed = newEntities.Remove(entity);
            }

            if (changed)
            {
                GameServerState.Instance.setDirtyLocal();
                if (NewEntitesChanged != null)
                {
                    NewEntitesChanged();
                }
            }
        }

        /// <summary>
        /// Returns settings with zoom 0 when none were saved for the island.
        /// </summary>
        public CameraSettings getIslandCameraSettings(int islandId)
        {
            CameraSettings settings;
            if (islandCameraSettings.TryGetValue(islandId, out settings))
            {
                return settings;
            }
            // A fresh object that is not stored. Editing it saves nothing; changes must go through
            // setIslandCameraSettings.
            return new CameraSettings();
        }

        public void setIslandCameraSettings(int islandId, Vector3 position, float zoom)
        {
            // Stores a new object rather than updating the old one, so an instance returned
            // earlier by getIslandCameraSettings does not see the change.
            islandCameraSettings[islandId] = new CameraSettings(position, zoom);
            GameServerState.Instance.setDirtyLocal();
        }

        public NotificationPreferences GetNotificationPreferences()
        {
            return notificationPreferences;
        }

        public JsonObject toJson()
        {
            // New entities are saved as their database ids, in list order.
            JsonArrayBuilder newEntityIds = GameServerState.getJsonFactory().createArrayBuilder();
            foreach (EntityStatic entity in newEntities)
            {
                newEntityIds.add(entity.getDatabaseID());
            }

            JsonArrayBuilder cameras = GameServerState.getJsonFactory().createArrayBuilder();
            foreach (KeyValuePair<int, CameraSettings> camera in islandCameraSettings)
            {
                // The array has no keys, so each element carries its own island id for islandOf to
                // read back.
                cameras.add(camera.Value.toJson(camera.Key));
            }

            // The entity type is written as its enum's int value, so changing the numeric values
            // of EntityType changes what a saved file loads as.
            return GameServerState.getJsonFactory().createObjectBuilder()
                .add(MUTE_AMBIENCE_KEY, muteAmbience)
                .add(PUSH_NOTIFICATIONS_KEY, pushNotificationsEnabled)
                .add(CONTEXT_BAR_OPEN_KEY, contextBarOpen)
                .add(FIELD_OF_VIEW_KEY, fieldOfView)
                .add(RATE_LEVEL_KEY, RateLevel)
                .add(RATE_REVISION_KEY, RateRevision)
                .add(DECORATION_HINT_KEY, decorationHintAcknowledged)
                .add(REMOVE_OBSTACLE_CONFIRMATION_KEY, removeObstacleConfirmation)
                .add(LAST_VIEWED_ENTITY_TYPE_KEY, (int)lastViewedEntityType)
                .add(NEW_ENTITIES_KEY, newEntityIds)
                .add(CAMERA_SETTINGS_KEY, cameras)
                .add(NOTIFICATION_PREFS_KEY, notificationPreferences.toJson())
                .build();
        }

        /// <summary>
        /// New entities are looked up in the loaded static data by ID; IDs it does not know are
        /// dropped.
        /// </summary>
        public void LoadFromJson(int dataFormat, JsonObject json)
        {
            // A null object leaves every current value unchanged.
            if (json == null)
            {
                return;
            }
            // Each scalar is read only when its key is present, so a file without that key keeps
            // the current value.
            if (json.containsKey(MUTE_AMBIENCE_KEY))
                muteAmbience = json.getBoolean(MUTE_AMBIENCE_KEY);
            if (json.containsKey(PUSH_NOTIFICATIONS_KEY))
                pushNotificationsEnabled = json.getBoolean(PUSH_NOTIFICATIONS_KEY);
            if (json.containsKey(CONTEXT_BAR_OPEN_KEY))
                contextBarOpen = json.getBoolean(CONTEXT_BAR_OPEN_KEY);
            if (json.containsKey(FIELD_OF_VIEW_KEY))
                fieldOfView = json.getInt(FIELD_OF_VIEW_KEY);
            if (json.containsKey(RATE_LEVEL_KEY))
                RateLevel = json.getInt(RATE_LEVEL_KEY);
            if (json.containsKey(RATE_REVISION_KEY))
                RateRevision = json.getInt(RATE_REVISION_KEY);
            if (json.containsKey(DECORATION_HINT_KEY))
                decorationHintAcknowledged = json.getBoolean(DECORATION_HINT_KEY);
            if (json.containsKey(REMOVE_OBSTACLE_CONFIRMATION_KEY))
                removeObstacleConfirmation = json.getBoolean(REMOVE_OBSTACLE_CONFIRMATION_KEY);
            if (json.containsKey(LAST_VIEWED_ENTITY_TYPE_KEY))
                lastViewedEntityType = (EntityType)json.getInt(LAST_VIEWED_ENTITY_TYPE_KEY);

            if (json.containsKey(NEW_ENTITIES_KEY))
            {
                // The list is cleared only inside this branch, so a file without the key keeps the
                // current list rather than emptying it.
                newEntities.Clear();
                JsonArray ids = json.getJsonArray(NEW_ENTITIES_KEY);
                // When the static data is not loaded yet it is null, every id is dropped and the
                // list ends empty; this load must therefore run after the static data is in place.
                GameStaticState staticData = GameServerState.Instance.getStaticData();
                for (int i = 0; i < ids.size(); i++)
                {
                    EntityStatic entity = staticData != null ? staticData.getItemByID(ids.getInt(i)) : null;
                    if (entity != null)
                    {
                        newEntities.Add(entity);
                    }
                }
            }

            if (json.containsKey(CAMERA_SETTINGS_KEY))
            {
                islandCameraSettings.Clear();
                JsonArray cameras = json.getJsonArray(CAMERA_SETTINGS_KEY);
                for (int i = 0; i < cameras.size(); i++)
                {
                    JsonObject camera = cameras.getJsonObject(i);
                    // If the array holds two elements for the same island, the later one
                    // overwrites the earlier.
                    islandCameraSettings[CameraSettings.islandOf(camera)] = CameraSettings.fromJson(camera);
                }
            }

            if (json.containsKey(NOTIFICATION_PREFS_KEY))
                notificationPreferences.LoadFromJson(json.getJsonObject(NOTIFICATION_PREFS_KEY));
        }
    }
}
