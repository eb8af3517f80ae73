// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Texts.TextRecognizer.
// The stand-in reads only the device's own 5x7 font (Android.Runtime.DeviceFont), dark on light, at any
// whole scale: one block per line of which every character is a glyph of the font.
using System;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Gms.Vision.Texts
{
    public class TextRecognizer : Detector
    {
        TextRecognizer()
        {
        }

        public override SparseArray Detect(Frame frame)
        {
            var bitmap = frame.Bitmap;
            int width = bitmap.Width, height = bitmap.Height;
            var ink = new bool[width * height];
            var rowInk = new bool[height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int argb = bitmap.GetPixel(x, y);
                    bool dark = (299 * ((argb >> 16) & 0xFF) + 587 * ((argb >> 8) & 0xFF) + 114 * (argb & 0xFF)) / 1000 < 96;
                    ink[y * width + x] = dark;
                    rowInk[y] |= dark;
                }
            }

            var blocks = new SparseArray();
            for (int y = 0; y < height;)
            {
                if (!rowInk[y])
                {
                    y++;
                    continue;
                }
                int top = y;
                while (y < height && rowInk[y])
                    y++;
                var text = readLine(ink, width, top, y);
                if (text != null)
                    blocks.Put(blocks.Size(), new TextBlock(text));
            }
            return blocks;
        }

        /// <summary>
        /// The line of rows top to bottom (exclusive), or null when it is not all glyphs of the font.
        /// </summary>
        static string readLine(bool[] ink, int width, int top, int bottom)
        {
            int scale = (bottom - top) / DeviceFont.Height;
            if (scale < 1 || scale * DeviceFont.Height != bottom - top)
                return null;

            var text = new StringBuilder();
            int previousCell = int.MinValue;
            for (int x = 0; x < width;)
            {
                if (!columnInk(ink, width, x, top, bottom))
                {
                    x++;
                    continue;
                }
                int left = x;
                while (x < width && columnInk(ink, width, x, top, bottom))
                    x++;

                char? glyph = null;
                int cell = left;
                for (int shift = 0; glyph == null && shift * scale <= DeviceFont.Width * scale - (x - left); shift++)
                {
                    cell = left - shift * scale;
                    glyph = DeviceFont.Match(cells(ink, width, cell, top, scale));
                }
                if (glyph == null)
                    return null;
                if (previousCell != int.MinValue)
                    text.Append(' ', Math.Max(0, (int)Math.Round((cell - previousCell) / (double)((DeviceFont.Width + 1) * scale)) - 1));
                text.Append(glyph.Value);
                previousCell = cell;
            }
            return text.Length == 0 ? null : text.ToString();
        }

        static bool columnInk(bool[] ink, int width, int x, int top, int bottom)
        {
            for (int y = top; y < bottom; y++)
            {
                if (ink[y * width + x])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The 5x7 font pixels of the cell at (left, top), each read at its centre.
        /// </summary>
        static bool[,] cells(bool[] ink, int width, int left, int top, int scale)
        {
            var result = new bool[DeviceFont.Width, DeviceFont.Height];
            for (int gy = 0; gy < DeviceFont.Height; gy++)
            {
                for (int gx = 0; gx < DeviceFont.Width; gx++)
                {
                    int x = left + gx * scale + scale / 2, y = top + gy * scale + scale / 2;
                    result[gx, gy] = x >= 0 && x < width && ink[y * width + x];
                }
            }
            return result;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public TextRecognizer Build()
            {
                return new TextRecognizer();
            }
        }
    }
}
