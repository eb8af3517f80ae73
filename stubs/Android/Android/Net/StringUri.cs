// Stand-in for the Android API: the Uri made from its text (android.net.Uri$StringUri).
namespace Android.Net
{
    internal sealed class StringUri : Uri
    {
        readonly string _text;

        internal StringUri(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
