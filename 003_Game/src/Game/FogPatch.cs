/*
 * Client fog patch with no behaviour beyond its base.
 */
using javax.json;
using UnityEngine;

namespace Game
{
    public class FogPatch : FogPatchBase
    {
		public FogPatch():base()
		{
		}
	}   
}
