// Stand-in for the Android API: Android.Media.Encoding, the sample encodings of audio data.
namespace Android.Media
{
    public enum Encoding
    {
        Pcm16bit = 2
    }
}
