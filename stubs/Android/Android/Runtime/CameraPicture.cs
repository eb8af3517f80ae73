// Stand-in for the phone (not an Android API): what the phone's cameras see. By default a generated
// scene (a face and the line "CAMERA <id>" in the device font on a grey-blue background); the camera
// device command gives a PNG file instead. The streams get it in NV21 (Y, then interleaved V and U).
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Util;

namespace Android.Runtime
{
    public static class CameraPicture
    {
        /// <summary>
        /// These are fixed values: every camera id reports the same frame rate, a sensor
        /// orientation of 0 and the same two sizes.
        /// </summary>
        internal const int FrameRate = 10;
        internal const int SensorOrientation = 0;
        internal static readonly Size[] Sizes = { new Size(640, 480), new Size(320, 240) };

        static readonly object _sync = new object();
        static readonly Dictionary<string, byte[]> _frames = new Dictionary<string, byte[]>();
        static string _imageFile;

        /// <summary>
        /// The PNG file the cameras see; null for the generated scene. A file that cannot be read as
        /// PNG throws ArgumentException.
        /// </summary>
        public static string ImageFile
        {
            get { return _imageFile; }
            set
            {
                if (value != null && BitmapFactory.DecodeFile(value) == null)
                    throw new ArgumentException("cannot read " + value + " as a PNG image");
                lock (_sync)
                {
                    _imageFile = value;
                    _frames.Clear();
                }
            }
        }

        /// <summary>
        /// The picture of the camera at the size, as NV21 bytes (shared: read only).
        /// </summary>
        internal static byte[] Nv21(string cameraId, int width, int height)
        {
            lock (_sync)
            {
                var key = cameraId + "/" + width + "x" + height;
                // One picture is built for each camera id and size and then reused, so each call
                // for the same id and size returns the same bytes, unlike a live camera. Only
                // setting ImageFile clears this cache.
                if (!_frames.TryGetValue(key, out var frame))
                {
                    frame = toNv21(picture(cameraId, width, height));
                    _frames[key] = frame;
                }
                return frame;
            }
        }

        static Bitmap picture(string cameraId, int width, int height)
        {
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var image = _imageFile == null ? null : BitmapFactory.DecodeFile(_imageFile);
            if (image != null)
            {
                // The PNG is stretched to the requested size without keeping its aspect ratio, and
                // every camera id gets the same image.
                new Canvas(bitmap).DrawBitmap(image, new Rect(0, 0, image.Width, image.Height), new Rect(0, 0, width, height), null);
                return bitmap;
            }

            fill(bitmap, (x, y) => rgb(190, 205, 225));
            double cx = width / 2.0, cy = height * 0.4, rx = width * 0.12, ry = height * 0.2;
            ellipse(bitmap, cx, cy, rx, ry, rgb(224, 172, 140));
            ellipse(bitmap, cx - rx * 0.4, cy - ry * 0.2, rx * 0.12, rx * 0.12, rgb(40, 30, 30));
            ellipse(bitmap, cx + rx * 0.4, cy - ry * 0.2, rx * 0.12, rx * 0.12, rgb(40, 30, 30));
            ellipse(bitmap, cx, cy + ry * 0.45, rx * 0.4, ry * 0.08, rgb(170, 70, 70));

            var text = "CAMERA " + cameraId;
            int scale = Math.Max(1, width / 160);
            int textWidth = text.Length * (DeviceFont.Width + 1) * scale - scale;
            DeviceFont.Draw(bitmap, text, (width - textWidth) / 2, (int)(height * 0.78), scale, rgb(30, 30, 30));
            return bitmap;
        }

        static int rgb(int r, int g, int b)
        {
            return unchecked((int)0xFF000000) | r << 16 | g << 8 | b;
        }

        static void fill(Bitmap bitmap, Func<int, int, int> colorAt)
        {
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    bitmap.Pixels[y * bitmap.Width + x] = colorAt(x, y);
        }

        static void ellipse(Bitmap bitmap, double cx, double cy, double rx, double ry, int argb)
        {
            for (int y = Math.Max(0, (int)(cy - ry)); y < Math.Min(bitmap.Height, (int)(cy + ry) + 1); y++)
            {
                for (int x = Math.Max(0, (int)(cx - rx)); x < Math.Min(bitmap.Width, (int)(cx + rx) + 1); x++)
                {
                    double dx = (x + 0.5 - cx) / rx, dy = (y + 0.5 - cy) / ry;
                    if (dx * dx + dy * dy <= 1)
                        bitmap.Pixels[y * bitmap.Width + x] = argb;
                }
            }
        }

        /// <summary>
        /// BT.601 video range; V and U are the means of each 2x2 block.
        /// </summary>
        static byte[] toNv21(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var nv21 = new byte[width * height * 3 / 2];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int argb = bitmap.Pixels[y * width + x];
                    int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                    nv21[y * width + x] = clamp(16 + (65.738 * r + 129.057 * g + 25.064 * b) / 256);
                }
            }
            for (int y = 0; y + 1 < height; y += 2)
            {
                for (int x = 0; x + 1 < width; x += 2)
                {
                    double r = 0, g = 0, b = 0;
                    foreach (var argb in new[] { bitmap.Pixels[y * width + x], bitmap.Pixels[y * width + x + 1], bitmap.Pixels[(y + 1) * width + x], bitmap.Pixels[(y + 1) * width + x + 1] })
                    {
                        r += ((argb >> 16) & 0xFF) / 4.0;
                        g += ((argb >> 8) & 0xFF) / 4.0;
                        b += (argb & 0xFF) / 4.0;
                    }
                    int uv = width * height + (y / 2) * width + x;
                    nv21[uv] = clamp(128 + (112.439 * r - 94.154 * g - 18.285 * b) / 256);
                    nv21[uv + 1] = clamp(128 + (-37.945 * r - 74.494 * g + 112.439 * b) / 256);
                }
            }
            return nv21;
        }

        static byte clamp(double value)
        {
            return (byte)Math.Clamp((int)Math.Round(value), 0, 255);
        }
    }
}
