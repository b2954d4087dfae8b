/*
 * Shared base for hidden object static data; it adds nothing to EntityStatic, and its fromJson
 * only calls the base.
 */
using AdvancedInspector;
using UnityEngine;
using javax.json;

namespace Game.Shared
{
	[DataBindable ]
	public class HiddenObjectStaticBase : EntityStatic
	{

		public HiddenObjectStaticBase()
		{

		}
		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}

	}

}
