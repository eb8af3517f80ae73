namespace Ozeki
{
    /// <summary>
    /// A width and height in (fractional) pixels.
    /// </summary>
    public struct OzSizeF
    {
        public float Width { get; }

        public float Height { get; }

        public OzSizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }
}
