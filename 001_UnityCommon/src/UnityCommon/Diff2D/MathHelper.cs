using System;

namespace UnityCommon.Diff2D
{
    /// <summary>
    /// Sine and cosine looked up from tables of 2048 steps per full turn; index an angle in radians
    /// with ((int)(angle * 2048 / 2π)) &amp; 2047.
    /// </summary>
    public static class MathHelper
    {
        public const int TableSize = 2048;

        public static readonly double[] sin_table = BuildTable(Math.Sin);
        public static readonly double[] cos_table = BuildTable(Math.Cos);

        private static double[] BuildTable(Func<double, double> f)
        {
            double[] table = new double[TableSize];
            for (int i = 0; i < TableSize; i++)
            {
                table[i] = f(i * 2.0 * Math.PI / TableSize);
            }
            return table;
        }
    }
}
