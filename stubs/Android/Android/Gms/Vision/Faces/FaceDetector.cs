// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Faces.FaceDetector. The
// stand-in has no face model: it takes each skin-coloured patch of face-like shape (about as tall as wide,
// or up to twice as tall, mostly filled, at least 1/200 of the frame) for a face.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Gms.Vision.Faces
{
    public class FaceDetector : Detector
    {
        readonly bool _prominentFaceOnly;

        FaceDetector(bool prominentFaceOnly)
        {
            _prominentFaceOnly = prominentFaceOnly;
        }

        /// <summary>
        /// The faces by id, the largest only when the detector was built for the prominent face.
        /// </summary>
        public override SparseArray Detect(Frame frame)
        {
            var bitmap = frame.Bitmap;
            // One pixel is sampled per step. For a 640-wide frame the step is 4 on a 160-wide
            // grid, so positions and sizes come out as multiples of 4 pixels.
            int step = Math.Max(1, bitmap.Width / 160), gw = bitmap.Width / step, gh = bitmap.Height / step;
            var skin = new bool[gw * gh];
            for (int y = 0; y < gh; y++)
                for (int x = 0; x < gw; x++)
                    skin[y * gw + x] = isSkin(bitmap.GetPixel(x * step, y * step));

            var faces = new List<Face>();
            var seen = new bool[gw * gh];
            for (int start = 0; start < skin.Length; start++)
            {
                if (!skin[start] || seen[start])
                    continue;

                int count = 0, minX = gw, minY = gh, maxX = 0, maxY = 0;
                var todo = new Stack<int>();
                todo.Push(start);
                seen[start] = true;
                while (todo.Count > 0)
                {
                    int i = todo.Pop(), x = i % gw, y = i / gw;
                    count++;
                    minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    foreach (int n in new[] { x > 0 ? i - 1 : -1, x < gw - 1 ? i + 1 : -1, i - gw, i + gw })
                    {
                        if (n >= 0 && n < skin.Length && skin[n] && !seen[n])
                        {
                            seen[n] = true;
                            todo.Push(n);
                        }
                    }
                }

                int w = maxX - minX + 1, h = maxY - minY + 1;
                if (count * 200 >= gw * gh && count * 2 >= w * h && h * 5 >= w * 4 && h <= 2 * w)
                    faces.Add(new Face(faces.Count, new PointF(minX * step, minY * step), w * step, h * step));
            }

            if (_prominentFaceOnly && faces.Count > 1)
            {
                faces.Sort((a, b) => (b.Width * b.Height).CompareTo(a.Width * a.Height));
                faces.RemoveRange(1, faces.Count - 1);
            }
            var result = new SparseArray();
            foreach (var face in faces)
                result.Put(face.Id, face);
            return result;
        }

        static bool isSkin(int argb)
        {
            int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
            int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            return r > 95 && g > 40 && b > 20 && max - min > 15 && r - g > 15 && r > b;
        }

        public class Builder : Java.Lang.Object
        {
            bool _prominentFaceOnly;

            public Builder(Context context)
            {
            }

            /// <summary>
            /// This, SetMode and SetTrackingEnabled ignore their arguments. The detector never
            /// classifies or tracks faces, and every mode finds the same patches.
            /// </summary>
            public Builder SetClassificationType(ClassificationType classificationType)
            {
                return this;
            }

            public Builder SetMode(FaceDetectionMode mode)
            {
                return this;
            }

            public Builder SetProminentFaceOnly(bool prominentFaceOnly)
            {
                _prominentFaceOnly = prominentFaceOnly;
                return this;
            }

            public Builder SetTrackingEnabled(bool trackingEnabled)
            {
                return this;
            }

            public FaceDetector Build()
            {
                return new FaceDetector(_prominentFaceOnly);
            }
        }
    }
}
