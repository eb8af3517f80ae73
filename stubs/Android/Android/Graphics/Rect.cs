// Stand-in for the Android API: Android.Graphics.Rect (right and bottom exclusive).
namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }
}
