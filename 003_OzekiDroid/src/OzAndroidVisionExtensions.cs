using Android.Gms.Vision.Faces;
using Android.Gms.Vision.Texts;

namespace Ozeki.Droid
{
    /// <summary>
    /// Turns the Google Play services vision results into the program's objects.
    /// </summary>
    public static class OzAndroidVisionExtensions
    {
        public static OzFace_Android AsOzFace(this Face face)
        {
            return new OzFace_Android((int)face.Position.X, (int)face.Position.Y, (int)face.Width, (int)face.Height);
        }

        public static OzDetectedTextBlock AsDetectedText(this TextBlock textBlock)
        {
            return new OzDetectedTextBlock(textBlock.Value);
        }
    }
}
