/*
 * Static portrait entity that adds no fields of its own: JSON reading and writing go straight to
 * EntityStatic, and getType reports PORTRAIT.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared
{
	public class PortraitStaticBase : EntityStatic
	{
		public PortraitStaticBase(){}

		/// <summary>
		/// Creates the instance as a PortraitStatic ScriptableObject, then fills it from JSON
		/// before returning it.
		/// </summary>
		public static PortraitStatic Create(int dataFormat, JsonObject obj)
		{
			PortraitStatic st = ScriptableObject.CreateInstance<PortraitStatic>();
			st.fromJson(dataFormat, obj);

			return st;
		}

		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}

		public override JsonObject toJson()
		{
			return toJsonObjectBuilder().build();
		}

		protected override JsonObjectBuilder toJsonObjectBuilder()
		{
			JsonObjectBuilder ob= base.toJsonObjectBuilder();

			return ob;
		}

		public override Game.Shared.EntityType getType()
		{
			return EntityType.PORTRAIT;
		}
	}
}
