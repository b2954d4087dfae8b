/*
 * Static decoration data that adds an instance prefab and a small icon, shown in the inspector, to
 * the base data loaded from JSON.
 */
using javax.json;
using Sirenix.OdinInspector;
using Game.Shared;
namespace Game
{
	[DataBindable]
	public class DecorationStatic : DecorationStaticBase
	{
		[ShowInInspector]
		public PrefabRef	InstancePrefab;

		[ShowInInspector, PropertyOrder(100)]
		public AlphaSprite	SmallIcon;

		public DecorationStatic()
		{
		}

		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}
	}
}
