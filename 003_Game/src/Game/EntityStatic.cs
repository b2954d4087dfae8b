using AdvancedInspector;
using Game.Shared;
using javax.json;
using Game;

namespace Game
{
    /// <summary>
    /// Static item data shown in the inspector without its script field. The icon and font settings
    /// are grouped under Audio / Visual.
    /// </summary>
    [AdvancedInspectorAttribute(ShowScript = false)]
    [DataBindable]
    public class EntityStatic : EntityStaticBase
    {
        [AdvancedInspector.DescriptorAttribute("Icon", "Store / Vault Icon"), Inspect(Priority = 100), Group("Audio / Visual")]
        public AlphaSpriteRef IconRef = new AlphaSpriteRef();

        /// <summary>
        /// The icon itself, for screens that set it straight on a sprite; IconRef is the one loaded
        /// through the DLC lookup.
        /// </summary>
        [Inspect, Group("Audio / Visual")]
        public AlphaSprite Icon;

        [Inspect, Group("Audio / Visual")]
        public FontProperties fontProperties;

        public EntityStatic() : base() { }

        public override void fromJson(int dataFormat, JsonObject obj)
        {
            base.fromJson(dataFormat, obj);
        }

        public override JsonObject toJson()
        {
            return toJsonObjectBuilder().build();
        }
    }
}
