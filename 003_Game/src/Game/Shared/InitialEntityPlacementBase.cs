/*
 * Describes where one entity starts on a grid. It holds integer coordinates, a byte-encoded scale
 * on each axis, a flip flag, a starting level and a referenced entity id. The JSON constructor and
 * toJsonObjectBuilder use the same keys, so written output can be read back. Scales are stored as
 * bytes made by WorldEntityBase.FloatToScale and read back through ScaleToFloat. The float
 * accessors wrap those two conversions.
 */
using javax.json;

namespace Game.Shared {
    public class InitialEntityPlacementBase {
        protected const string X_KEY                   = "x";
        protected const string Y_KEY                   = "y";
        protected const string ENTITY_DATABASE_ID_KEY  = "entity_id";
        protected const string SCALEX_KEY              = "scaleX";
        protected const string SCALEY_KEY              = "scaleY";
        protected const string FLIP_KEY                = "flip";
        protected const string STARTING_LEVEL_KEY      = "starting_level";
        public int x;
        public int y;
        public EntityStaticDbRef entity = new EntityStaticDbRef(0);
        /// <summary>
        /// Both scales default to the encoded form of 1.0, so a placement built without JSON is
        /// unscaled.
        /// </summary>
        public byte scaleX = WorldEntityBase.FloatToScale(1.0f);
        public byte scaleY = WorldEntityBase.FloatToScale(1.0f);
        public bool flip;
        public int startingLevel;

        public InitialEntityPlacementBase() {
            SetScaleXAsFloat(1.0f);
            SetScaleYAsFloat(1.0f);
        }

        public InitialEntityPlacementBase(JsonObject obj) {
            x = obj.getInt(X_KEY);
            y = obj.getInt(Y_KEY);
            // The stored integer is cast to byte, keeping only its low 8 bits. It is expected to
            // be the already encoded scale, not a float value.
            scaleX = (byte)obj.getInt(SCALEX_KEY);
            scaleY = (byte)obj.getInt(SCALEY_KEY);
            flip = obj.getBoolean(FLIP_KEY);
            startingLevel = obj.getInt(STARTING_LEVEL_KEY);
            // The entity reference keeps its own object and only its Id is overwritten.
            this.entity.Id = obj.getInt(ENTITY_DATABASE_ID_KEY);
        }

        /// <summary>
        /// Virtual so subclasses can add their own keys to the same builder.
        /// </summary>
        public virtual JsonObjectBuilder toJsonObjectBuilder() {
            JsonObjectBuilder job = GameServerStateBase.getJsonFactory().createObjectBuilder();
            // The literal keys "x" and "y" equal X_KEY and Y_KEY, so the JSON constructor reads
            // them back.
            job.add("x", this.x);
            job.add("y", this.y);
            // Scales are written as ints, and the JSON constructor casts them back to byte.
            job.add(SCALEX_KEY, (int)this.scaleX);
            job.add(SCALEY_KEY, (int)this.scaleY);
            job.add(FLIP_KEY, flip);
            job.add(STARTING_LEVEL_KEY, startingLevel);
            job.add(ENTITY_DATABASE_ID_KEY, this.entity.Id);
            return job;
        }

        public void SetScaleXAsFloat(float v) { scaleX = WorldEntityBase.FloatToScale(v); }

        public float GetScaleXAsFloat() { return WorldEntityBase.ScaleToFloat(scaleX); }
    
        public void SetScaleYAsFloat(float v) { scaleY = WorldEntityBase.FloatToScale(v); }

        public float GetScaleYAsFloat() { return WorldEntityBase.ScaleToFloat(scaleY); }
    }
}
