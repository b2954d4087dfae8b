/*
 * An empty base class with only a parameterless constructor.
 */
namespace Game.Shared
{
    public class SystemTimeBase
    {
        public SystemTimeBase()
        {
        }
    }
}
