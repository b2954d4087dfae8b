/*
 * Holds a fog patch's byte level and the tile positions it covers.
 */
using System.Collections.Generic;

namespace Game.Shared
{
    public class FogPatchStaticBase
    {
        protected byte level;
        protected List<Position> tiles;

        public FogPatchStaticBase()
        {
            
        }
    }
}
