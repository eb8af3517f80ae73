// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Faces.FaceDetectionMode.
namespace Android.Gms.Vision.Faces
{
    public enum FaceDetectionMode
    {
        Accurate = 1,
    }
}
