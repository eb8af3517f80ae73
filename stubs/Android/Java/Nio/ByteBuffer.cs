// Stand-in for the Android API: Java.Nio.ByteBuffer, only wrapping an array.
namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        internal byte[] Array { get; }

        internal int Position { get; set; }

        ByteBuffer(byte[] array)
        {
            Array = array;
        }

        public static ByteBuffer Wrap(byte[] array)
        {
            return new ByteBuffer(array);
        }
    }
}
