namespace Ozeki
{
    /// <summary>
    /// A colour with alpha.
    /// </summary>
    public struct OzColor
    {
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public OzColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// The colour of a 32-bit ARGB value (alpha in the highest byte).
        /// </summary>
        public static OzColor FromArgb(int argb)
        {
            return new OzColor((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
