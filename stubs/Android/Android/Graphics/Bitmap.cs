// Stand-in for the Android API: Android.Graphics.Bitmap, ARGB pixels in a managed array.
using System.IO;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal int[] Pixels { get; private set; }

        internal Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        public int ByteCount => Width * Height * 4;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, new int[width * height]);
        }

        /// <summary>
        /// The part (x, y, width, height) of the source transformed by the matrix (nearest pixel).
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            return m.Apply(source, x, y, width, height);
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            return new Bitmap(Width, Height, (int[])Pixels.Clone());
        }

        public Config GetConfig()
        {
            return Config.Argb8888;
        }

        public AndroidBitmapInfo GetBitmapInfo()
        {
            return new AndroidBitmapInfo(Format.Rgba8888);
        }

        public int GetPixel(int x, int y)
        {
            return Pixels[y * Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            Pixels[y * Width + x] = color.ToArgb();
        }

        /// <summary>
        /// Writes the pixels in memory order: R, G, B, A bytes per pixel.
        /// </summary>
        public void CopyPixelsToBuffer(Java.Nio.ByteBuffer dst)
        {
            foreach (var argb in Pixels)
            {
                dst.Array[dst.Position++] = (byte)(argb >> 16);
                dst.Array[dst.Position++] = (byte)(argb >> 8);
                dst.Array[dst.Position++] = (byte)argb;
                dst.Array[dst.Position++] = (byte)(argb >> 24);
            }
        }

        /// <summary>
        /// Writes the image as PNG. JPEG is not supported by the stand-in: it writes nothing and
        /// returns false, as Android does when it cannot compress.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format != CompressFormat.Png)
                return false;

            PngCodec.Encode(this, stream);
            return true;
        }

        /// <summary>
        /// Frees the pixels; the bitmap cannot be used afterwards.
        /// </summary>
        public void Recycle()
        {
            Pixels = null;
        }

        public enum Config
        {
            Argb8888 = 5,
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
        }
    }
}
