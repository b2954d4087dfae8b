/*
 * Holds a reference to a fog patch's static data; the constructor does nothing.
 */
namespace Game
{
    public class FogPatchBase
    {
        protected FogPatchStatic staticData;

        public FogPatchBase()
        {
            
        }
    }
}
