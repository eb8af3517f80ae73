// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Texts.TextBlock, text
// read on a frame.
namespace Android.Gms.Vision.Texts
{
    public class TextBlock : Java.Lang.Object
    {
        internal TextBlock(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
