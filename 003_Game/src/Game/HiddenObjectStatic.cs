using Game.Shared;
using UnityCommon.Anim2D;
using UnityEngine;
using Sirenix.OdinInspector;
using javax.json;

#if UNITY_EDITOR
using AdvancedInspector;
#endif

namespace Game
{
	[DataBindable]
	public class HiddenObjectStatic : HiddenObjectStaticBase
	{
		[ShowInInspector]
		public AnimData2D Animation;
		[ShowInInspector]
		public GameObject PrefabInstance;


		public HiddenObjectStatic()
		{

		}
		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}

	}

}
