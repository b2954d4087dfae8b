/*
 * Client static fog patch data, adding nothing to its base.
 */
using javax.json;
using Game.Shared;

namespace Game
{
    public class FogPatchStatic : FogPatchStaticBase
    {
		public FogPatchStatic() : base()
		{
		}

    }
}
