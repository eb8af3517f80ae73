namespace Ozeki
{
    /// <summary>
    /// Width and height of an image or video frame in pixels.
    /// </summary>
    public class OzResolution
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public OzResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OzResolution;
            return other != null && Width == other.Width && Height == other.Height;
        }

        public override int GetHashCode()
        {
            return Width * 65536 + Height;
        }

        /// <summary>
        /// For example "640x480".
        /// </summary>
        public override string ToString()
        {
            return Width + "x" + Height;
        }
    }
}
