/*
 * Holds the per-instance placement state of a world entity: grid id, x/y position, volume, scale
 * and a packed set of boolean flags, loaded from and saved to JSON under the same keys. Flip,
 * mute, favorite and special-acquisition each live as one bit in internalFlags and are read and
 * written only through the bit helpers. Footprint sizes come from the entity's WorldEntityStatic
 * data, with width and height swapped while flipped. reset restarts timers for structures or
 * monsters at a given server time.
 */
using javax.json;

using GameObject = UnityEngine.GameObject;
using UnityEngine;

using Sirenix.OdinInspector;

namespace Game.Shared
{
    public class WorldEntityBase : Entity
    {
        /// <summary>
        /// Each flag is a distinct bit, so they combine with OR; a flipped favorite entity has
        /// internalFlags 0x5.
        /// </summary>
        public const int FLIPPED_FLAG = 0x1;
        public const int MUTED_FLAG = 0x2;
        public const int FAVORITE_FLAG = 0x4;
        public const int SPECIAL_ACQUISITION_FLAG = 0x8;

        /// <summary>
        /// The constructor and toJsonObjectBuilder share these keys, so renaming one stops saved
        /// data from loading back into the same field.
        /// </summary>
        protected const string GRID_ID_KEY = "grid_id";
        protected const string X_KEY = "x";
        protected const string Y_KEY = "y";
        protected const string MUTED_KEY = "muted";
        protected const string VOLUME_KEY = "volume";
        protected const string FLIP_KEY = "flip";
        protected const string SCALEX_KEY = "scaleX";
        protected const string SCALEY_KEY = "scaleY";
        protected const string SPECIAL_ACQUISITION_KEY = "specialAcquisition";

        [ShowInInspector, ReadOnly]
        protected int gridId;
        [ShowInInspector, ReadOnly]
        protected int x;
        [ShowInInspector, ReadOnly]
        protected int y;
        /// <summary>
        /// Starts at 0, so every flag is false until a setter or setFlags changes it.
        /// </summary>
        protected int internalFlags;          
        protected int volume = 100;
        /// <summary>
        /// 64 stands for a scale of 1.0 in ScaleToFloat and FloatToScale.
        /// </summary>
        protected byte scaleX = 64;
        protected byte scaleY = 64;

        protected WorldEntityBase() { }
        
        public WorldEntityBase(int dataFormat, JsonObject json, int islandID) : base(dataFormat, json, islandID)
        {
            // The byte cast keeps only the low 8 bits, so a stored 300 loads as 44.
            gridId = (byte)json.getInt(GRID_ID_KEY);
            x = json.getInt(X_KEY);
            y = json.getInt(Y_KEY);
            // Muted, flip, scaleX and scaleY are read without a presence check; volume and special
            // acquisition are optional.
            setMuted(json.getBoolean(MUTED_KEY));
            if (json.containsKey(VOLUME_KEY))
            {
                volume = json.getInt(VOLUME_KEY);
            }
            else
            {
                volume = 100;
            }
            setFlip(json.getBoolean(FLIP_KEY));
            scaleX = (byte)json.getInt(SCALEX_KEY);
            scaleY = (byte)json.getInt(SCALEY_KEY);
            // When the key is absent the bit keeps its current value, which is clear on a newly
            // loaded object.
            if (json.containsKey(SPECIAL_ACQUISITION_KEY))
                setSpecialAcquisition(json.getBoolean(SPECIAL_ACQUISITION_KEY));
        }

        public WorldEntityBase(int databaseId, int instanceID) : base(databaseId, instanceID) {}

        /// <summary>
        /// Writes every key the JSON constructor reads, so a saved entity loads back with the same
        /// state; the scales are widened to int before being written.
        /// </summary>
        protected override JsonObjectBuilder toJsonObjectBuilder ()
        {
            JsonObjectBuilder builder = base.toJsonObjectBuilder();
            builder.add(GRID_ID_KEY, gridId);
            builder.add(X_KEY, x);
            builder.add(Y_KEY, y);
            builder.add(MUTED_KEY, getMuted());
            builder.add(VOLUME_KEY, volume);
            builder.add(FLIP_KEY, getFlip());
            builder.add(SCALEX_KEY, (int)scaleX);
            builder.add(SCALEY_KEY, (int)scaleY);
            builder.add(SPECIAL_ACQUISITION_KEY, isSpecialAcquisition());
            return builder;
        }
        
        public int getGridId()
        {
            return gridId;
        }
        
        public int getX()
        {
            return x;
        }
        
        public int getY()
        {
            return y;
        }
        
        public int getVolume() {
            return volume;
        }
        
        public void setVolume(int value) {
            volume = value;
        }

        public bool getFlip()
        {
            return (internalFlags & FLIPPED_FLAG) != 0;
        }

        public bool getMuted()
        {
            return (internalFlags & MUTED_FLAG) != 0;
        }
        
        public bool getFavorite()
        {
            return (internalFlags & FAVORITE_FLAG) != 0;
        }
        
        public bool isSpecialAcquisition()
        {
            return (internalFlags & SPECIAL_ACQUISITION_FLAG) != 0;
        }
        
        private void setFlag(int flag, bool newValue)
        {
            // Clears the bit, then sets it again only when newValue is true: flags 0x5 with
            // setFlag(FAVORITE_FLAG, false) becomes 0x1, while other bits are kept.
            internalFlags = (internalFlags & (~flag)) | (newValue ? flag : 0);
        }

        public void setFlip(bool newValue)
        {
            setFlag(FLIPPED_FLAG, newValue);
        }

        public void setMuted(bool newValue)
        {
            setFlag(MUTED_FLAG, newValue);
        }
        
        public void setFavorite(bool newValue)
        {
            setFlag(FAVORITE_FLAG, newValue);
        }
        
        public void setSpecialAcquisition(bool newValue)
        {
            setFlag(SPECIAL_ACQUISITION_FLAG, newValue);
        }

        public int getFlags()
        {
            return internalFlags;
        }

        /// <summary>
        /// Replaces all bits at once, including bits that no constant names.
        /// </summary>
        public void setFlags(int flags)
        {
            internalFlags = flags;
        }
        
        public int getStaticWidth()
        {
            return ((WorldEntityStatic)getStaticData()).getWidth(getIslandDatabaseID());
        }
        
        public int getStaticHeight()
        {
            return ((WorldEntityStatic)getStaticData()).getHeight(getIslandDatabaseID());
        }
        
        /// <summary>
        /// A flip swaps the footprint axes, so a 2-wide, 3-high entity reports width 3 when
        /// flipped; getFlippedHeight mirrors this.
        /// </summary>
        public int getFlippedWidth()
        {
            if (getFlip())
                return ((WorldEntityStatic)getStaticData()).getHeight(getIslandDatabaseID());

            return ((WorldEntityStatic)getStaticData()).getWidth(getIslandDatabaseID());
        }
        
        public int getFlippedHeight()
        {
            if (getFlip())
                return ((WorldEntityStatic)getStaticData()).getWidth(getIslandDatabaseID());

            return ((WorldEntityStatic)getStaticData()).getHeight(getIslandDatabaseID());
        }

        public byte getScaleX()
        {
            return scaleX;
        }
        
        public void setScaleX(byte newScale)
        {
            scaleX = newScale;
        }
        
        public float getFloatScaleX()
        {
            return ScaleToFloat(scaleX);
        }
        public void setFloatScaleX(float s)
        {
            scaleX = FloatToScale(s);
        }
        
        public byte getScaleY()
        {
            return scaleY;
        }
        
        public void setScaleY(byte newScale)
        {
            scaleY = newScale;
        }
        
        public float getFloatScaleY()
        {
            return ScaleToFloat(scaleY);
        }

        public void setFloatScaleY(float s)
        {
            scaleY = FloatToScale(s);
        }

        public static float ScaleToFloat(byte scale)
        {
            return scale / 64f;
        }

        /// <summary>
        /// Multiplies by 64, clamps to 0..255 and truncates: 1.5 gives 96, 5.0 gives 320 and clamps
        /// to 255, and negatives give 0.
        /// </summary>
        public static byte FloatToScale(float s)
        {
            s = s * 64;
            if (s < 0)
                s = 0;
            else if (s > 255)
                s = 255;

            return (byte)s;
        }

        /// <summary>
        /// Sets the inherited island field directly and changes only the flip bit of internalFlags,
        /// leaving the other flags as they were.
        /// </summary>
        public void internalSetPosition(int newIsland, int newGrid, int newX, int newY, bool newFlip)
        {
            islandDatabaseId = newIsland;
            gridId = newGrid;
            x = newX;
            y = newY;
            setFlip(newFlip);
        }

        public void reset(ServerTime when)
        {
            // This check does not rule out the Structure branch below, so a crystal spawner that
            // is a Structure runs both.
            if (GameServerStateBase.isCrystalSpawner (this)) {
                Structure thisStructure = (Structure)this;
                GameServerState.Instance.resultsCrystalSpawner(thisStructure, when);
            }

            // if this was a structure we need to reset the
            // startTime and crafting queue
            if (this is Structure)
            {
                var asStructure = ((Structure)this);
                StructureStatic sd = (StructureStatic)asStructure.getStaticData();

                // first off, cancel any notifications since their
                // times should now be null
                asStructure.craftingQueue.CancelNotifications(asStructure);

                // Notifications are cancelled first, while the queue still holds its entries; then
                // the start time moves to when, the queue is emptied, and the slot limits are
                // reloaded from the static data.
                asStructure.craftingQueue.internalSetStartTime(when);
                asStructure.craftingQueue.internalClearQueue();
                asStructure.craftingQueue.updateMinimumSlots(sd.baseSlotCount);
                asStructure.craftingQueue.updateMaximumSlots(sd.maxSlotCount);

                // if we've built it past the current max level,
                // we'll need to go down to fix that
                if (getLevel() > sd.maxLevel)
                    setLevel(sd.maxLevel);
            }
            else if (this is Monster)
            {
                // Monsters keep their timer in the order that the server state holds, so that
                // timer restarts at when.
                var m = GameServerState.Instance.getOrder(this);
                m.timer.internalSetStartTime(when);
            }
        }
    }
}
