namespace Ozeki.Common
{
    /// <summary>
    /// Helpers shared by the OzTuple classes.
    /// </summary>
    public static class OzTuple
    {
        /// <summary>
        /// Mixes two hash codes so that swapped items give different results.
        /// </summary>
        internal static int CombineHashCodes(int h1, int h2)
        {
            return ((h1 << 5) + h1) ^ h2;
        }

        internal static int CombineHashCodes(int h1, int h2, int h3)
        {
            return CombineHashCodes(CombineHashCodes(h1, h2), h3);
        }
    }
}
