// Stand-in for the Android API: Android.Renderscripts.ScriptIntrinsicYuvToRGB, NV21 (a Y plane, then
// interleaved V and U at half resolution) to RGBA with the BT.601 video-range coefficients.
using System;

namespace Android.Renderscripts
{
    public class ScriptIntrinsicYuvToRGB : Java.Lang.Object
    {
        Allocation _input;

        ScriptIntrinsicYuvToRGB()
        {
        }

        public static ScriptIntrinsicYuvToRGB Create(RenderScript rs, Element e)
        {
            return new ScriptIntrinsicYuvToRGB();
        }

        public void SetInput(Allocation ain)
        {
            _input = ain;
        }

        /// <summary>
        /// Fills the output (X by Y RGBA cells) from the input's NV21 bytes; missing input bytes read as 0.
        /// </summary>
        public void ForEach(Allocation aout)
        {
            int width = aout.Type.X, height = aout.Type.Y;
            byte[] yuv = _input.Data, rgba = aout.Data;
            int at(int i) => i < yuv.Length ? yuv[i] : 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int uv = width * height + (y / 2) * width + (x / 2) * 2;
                    double c = 1.164 * (at(y * width + x) - 16), v = at(uv) - 128, u = at(uv + 1) - 128;
                    int o = (y * width + x) * 4;
                    rgba[o] = clamp(c + 1.596 * v);
                    rgba[o + 1] = clamp(c - 0.391 * u - 0.813 * v);
                    rgba[o + 2] = clamp(c + 2.018 * u);
                    rgba[o + 3] = 255;
                }
            }
        }

        static byte clamp(double value)
        {
            return (byte)Math.Clamp((int)Math.Round(value), 0, 255);
        }
    }
}
