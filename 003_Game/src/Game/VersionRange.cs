/*
 * Inclusive integer range of versions; supports(ver) is true when min <= ver <= max, so the
 * default 0..0 accepts only 0.
 */
using javax.json;

namespace Game
{
    public class VersionRange
    {
        public int min;
        public int max;

        public VersionRange()
        {
            min = max = 0;
        }
        
        public VersionRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public bool supports(int ver)
        {
            return ver >= min && ver <= max;
        }
    }
}
