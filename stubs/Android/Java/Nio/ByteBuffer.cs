// Stand-in for the Android API: Java.Nio.ByteBuffer, an array (or part of one) read from a position.
namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        internal byte[] Array { get; }

        internal int Position { get; set; }

        internal int Limit { get; }

        ByteBuffer(byte[] array) : this(array, 0, array.Length)
        {
        }

        /// <summary>
        /// A buffer over length bytes of the array from offset (as ByteBuffer.wrap(array, offset, length)).
        /// </summary>
        internal ByteBuffer(byte[] array, int offset, int length)
        {
            Array = array;
            Position = offset;
            Limit = offset + length;
        }

        public int Remaining()
        {
            return Limit - Position;
        }

        /// <summary>
        /// Reads length bytes into dst from offset; throws when fewer remain.
        /// </summary>
        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > Remaining())
                throw new BufferUnderflowException();
            System.Array.Copy(Array, Position, dst, offset, length);
            Position += length;
            return this;
        }

        public static ByteBuffer Wrap(byte[] array)
        {
            return new ByteBuffer(array);
        }
    }
}
