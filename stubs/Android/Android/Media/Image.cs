// Stand-in for the Android API: Android.Media.Image, a YUV_420_888 camera frame laid out as most
// phones give it: a Y plane, and U and V planes that share one interleaved V/U buffer (pixel stride 2).
using Java.Nio;

namespace Android.Media
{
    public class Image : Java.Lang.Object
    {
        readonly ImageReader _reader;
        readonly byte[] _nv21;
        bool _closed;

        internal Image(ImageReader reader, int width, int height, byte[] nv21, long timestamp)
        {
            _reader = reader;
            Width = width;
            Height = height;
            _nv21 = nv21;
            Timestamp = timestamp;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Capture time in nanoseconds.
        /// </summary>
        public long Timestamp { get; }

        /// <summary>
        /// Y, U and V; each plane's buffer reads from its first byte.
        /// </summary>
        public Plane[] GetPlanes()
        {
            int ySize = Width * Height;
            return new[]
            {
                new Plane(new ByteBuffer(_nv21, 0, ySize), 1, Width),
                new Plane(new ByteBuffer(_nv21, ySize + 1, ySize / 2 - 1), 2, Width),
                new Plane(new ByteBuffer(_nv21, ySize, ySize / 2 - 1), 2, Width),
            };
        }

        /// <summary>
        /// Gives the image back to its reader.
        /// </summary>
        public void Close()
        {
            if (_closed)
                return;
            _closed = true;
            _reader.Release();
        }

        public override void Dispose()
        {
            Close();
        }

        public class Plane : Java.Lang.Object
        {
            internal Plane(ByteBuffer buffer, int pixelStride, int rowStride)
            {
                Buffer = buffer;
                PixelStride = pixelStride;
                RowStride = rowStride;
            }

            public ByteBuffer Buffer { get; }

            public int PixelStride { get; }

            public int RowStride { get; }
        }
    }
}
