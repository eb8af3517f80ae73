// Stand-in for the Android API: Android.Graphics.Color, an ARGB colour.
namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public static Color Transparent => new Color(0);

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color White => new Color(-1);

        internal int A => (_argb >> 24) & 0xFF;

        internal int R => (_argb >> 16) & 0xFF;

        internal int G => (_argb >> 8) & 0xFF;

        internal int B => _argb & 0xFF;

        public int ToArgb()
        {
            return _argb;
        }

        public static bool operator ==(Color left, Color right) => left._argb == right._argb;

        public static bool operator !=(Color left, Color right) => left._argb != right._argb;

        public override bool Equals(object obj) => obj is Color other && other._argb == _argb;

        public override int GetHashCode() => _argb;
    }
}
