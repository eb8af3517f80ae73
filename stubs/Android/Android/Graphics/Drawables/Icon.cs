// Stand-in for the Android API: Android.Graphics.Drawables.Icon.
namespace Android.Graphics.Drawables
{
    public sealed class Icon : Java.Lang.Object
    {
        Icon(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }

        public static Icon CreateWithData(byte[] data, int offset, int length)
        {
            var copy = new byte[length];
            System.Array.Copy(data, offset, copy, 0, length);
            return new Icon(copy);
        }
    }
}
