// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Faces.ClassificationType.
namespace Android.Gms.Vision.Faces
{
    public enum ClassificationType
    {
        NoClassifications = 0,
    }
}
