/*
 * Holds a pixel rectangle by its four edges; nothing checks that Left is at most Right or Top at
 * most Bottom.
 */
namespace Ozeki
{
    /// <summary>
    /// A rectangle of pixels.
    /// </summary>
    public struct OzRectangle
    {
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }

        public OzRectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
