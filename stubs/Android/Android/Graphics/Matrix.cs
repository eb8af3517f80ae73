// Stand-in for the Android API: Android.Graphics.Matrix, an affine transform of points (and of bitmaps
// through Bitmap.CreateBitmap).
using System;

namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        // x' = a*x + b*y + c, y' = d*x + e*y + f
        double _a = 1, _b, _c, _d, _e = 1, _f;

        /// <summary>
        /// Rotates clockwise (y points down) about the origin after the current transform.
        /// </summary>
        public bool PostRotate(float degrees)
        {
            double rad = degrees * Math.PI / 180, cos = Math.Cos(rad), sin = Math.Sin(rad);
            post(cos, -sin, 0, sin, cos, 0);
            return true;
        }

        /// <summary>
        /// Scales about the point (px, py) after the current transform.
        /// </summary>
        public bool PostScale(float sx, float sy, float px, float py)
        {
            post(sx, 0, px - sx * px, 0, sy, py - sy * py);
            return true;
        }

        void post(double a, double b, double c, double d, double e, double f)
        {
            double na = a * _a + b * _d, nb = a * _b + b * _e, nc = a * _c + b * _f + c;
            double nd = d * _a + e * _d, ne = d * _b + e * _e, nf = d * _c + e * _f + f;
            _a = na; _b = nb; _c = nc; _d = nd; _e = ne; _f = nf;
        }

        /// <summary>
        /// The part (x, y, width, height) of the source, transformed and moved so that its bounds
        /// start at (0, 0), as Bitmap.CreateBitmap makes it; pixels outside the part stay transparent.
        /// </summary>
        internal Bitmap Apply(Bitmap source, int x, int y, int width, int height)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var (px, py) in new[] { (0, 0), (width, 0), (0, height), (width, height) })
            {
                double tx = _a * px + _b * py + _c, ty = _d * px + _e * py + _f;
                minX = Math.Min(minX, tx); maxX = Math.Max(maxX, tx);
                minY = Math.Min(minY, ty); maxY = Math.Max(maxY, ty);
            }

            int outWidth = (int)Math.Round(maxX - minX), outHeight = (int)Math.Round(maxY - minY);
            var result = Bitmap.CreateBitmap(outWidth, outHeight, Bitmap.Config.Argb8888);
            double det = _a * _e - _b * _d;
            for (int oy = 0; oy < outHeight; oy++)
            {
                for (int ox = 0; ox < outWidth; ox++)
                {
                    double tx = ox + 0.5 + minX - _c, ty = oy + 0.5 + minY - _f;
                    int sx = (int)Math.Floor((_e * tx - _b * ty) / det);
                    int sy = (int)Math.Floor((-_d * tx + _a * ty) / det);
                    if (sx >= 0 && sx < width && sy >= 0 && sy < height)
                        result.Pixels[oy * outWidth + ox] = source.GetPixel(x + sx, y + sy);
                }
            }
            return result;
        }
    }
}
