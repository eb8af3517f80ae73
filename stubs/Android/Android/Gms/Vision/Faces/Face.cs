// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Faces.Face, a face found
// on a frame: its top left corner and size in pixels.
using Android.Graphics;

namespace Android.Gms.Vision.Faces
{
    public class Face : Java.Lang.Object
    {
        internal Face(int id, PointF position, float width, float height)
        {
            Id = id;
            Position = position;
            Width = width;
            Height = height;
        }

        public int Id { get; }

        public PointF Position { get; }

        public float Width { get; }

        public float Height { get; }
    }
}
