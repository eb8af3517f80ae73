using System;
using System.IO;
using Android.Graphics;
using Ozeki;
using Ozeki.Droid;
using Ozeki.Media;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The phone's video filters on a picture of four coloured quadrants: the text overlay writes on
    /// the frame, rotate/flip turns and mirrors it.
    /// </summary>
    public class VideoFilterTests
    {
        static readonly int[] Colours = { 0xC82828, 0x28C828, 0x2828C8, 0xE6E6E6 };

        /// <summary>
        /// A 640x480 picture with Colours 0 to 3 in its top left, top right, bottom left and bottom
        /// right quadrants.
        /// </summary>
        internal static Bitmap Quadrants()
        {
            var bitmap = Bitmap.CreateBitmap(640, 480, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            for (int i = 0; i < 4; i++)
                canvas.DrawRect(new Rect(i % 2 * 320, i / 2 * 240, i % 2 * 320 + 320, i / 2 * 240 + 240), new Paint { Color = new Color(unchecked((int)0xFF000000) | Colours[i]) });
            return bitmap;
        }

        /// <summary>
        /// The middles of the quadrants (top left, top right, bottom left, bottom right) have the
        /// colours (indexes of Colours), give or take a little.
        /// </summary>
        internal static void AssertQuadrants(Bitmap picture, params int[] colours)
        {
            for (int i = 0; i < 4; i++)
            {
                int pixel = picture.GetPixel(160 + i % 2 * 320, 120 + i / 2 * 240), expected = Colours[colours[i]], difference = 0;
                for (int shift = 0; shift < 24; shift += 8)
                    difference += Math.Abs((pixel >> shift & 0xFF) - (expected >> shift & 0xFF));
                Assert.True(difference < 20, $"quadrant {i}: {pixel & 0xFFFFFF:X6} instead of {expected:X6}");
            }
        }

        /// <summary>
        /// What the filter sends on for a 640x480 frame of the picture.
        /// </summary>
        static Bitmap filter(VideoHandler filter, Bitmap picture)
        {
            var output = new Last();
            filter.ConnectReceiver(output);
            var png = new MemoryStream();
            picture.Compress(Bitmap.CompressFormat.Png, 100, png);
            filter.OnDataReceived(null, new VideoData(new VideoFormat(VideoType.RGB32, new OzResolution(640, 480), OzPixelFormat.Argb32), png.ToArray(), 0));
            return BitmapFactory.DecodeByteArray(output.Data.Data, 0, output.Data.Data.Length);
        }

        sealed class Last : VideoReceiver
        {
            public VideoData Data;

            protected override void OnDataReceived(object sender, VideoData data)
            {
                Data = data;
            }
        }

        [Fact]
        public void OverlayWritesTheTextOnTheFrame()
        {
            var frame = filter(new OzTextOverlay_Android { Text = "HI", X = 100, Y = 50 }, Quadrants());

            // The text is 640/30 = 21 high, its baseline at Y + 21: in the device font a font pixel is
            // 2 pixels, so "HI" covers 100..119 x 57..70 in black.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < frame.Height; y++)
                for (int x = 0; x < frame.Width; x++)
                    if (frame.GetPixel(x, y) == Color.Black.ToArgb())
                        (left, top, right, bottom) = (Math.Min(left, x), Math.Min(top, y), Math.Max(right, x), Math.Max(bottom, y));
            Assert.Equal((100, 57, 119, 70), (left, top, right, bottom));
            AssertQuadrants(frame, 0, 1, 2, 3);
        }

        [Theory]
        [InlineData(OzRotateFlipType.FlipHorizontal, new[] { 1, 0, 3, 2 })]
        [InlineData(OzRotateFlipType.RotateCW90, new[] { 2, 0, 3, 1 })]
        [InlineData(OzRotateFlipType.RotateCW90_FlipHorizontal, new[] { 0, 2, 1, 3 })]
        public void RotateFlipTurnsAndMirrorsTheFrame(OzRotateFlipType rotate, int[] quadrants)
        {
            // A turned 480x640 picture is scaled back to cover 640x480, its middle kept.
            var frame = filter(new OzRotateFlip_Android { Rotate = rotate }, Quadrants());
            Assert.Equal((640, 480), (frame.Width, frame.Height));
            AssertQuadrants(frame, quadrants);
        }
    }
}
