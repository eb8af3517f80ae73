// Stand-in for the Android API: Android.Renderscripts.Allocation, the memory a script reads and writes.
using Android.Graphics;

namespace Android.Renderscripts
{
    public class Allocation : Java.Lang.Object
    {
        Allocation(Type type)
        {
            Type = type;
            Data = new byte[type.X * type.Y * type.Element.Bytes];
        }

        internal Type Type { get; }

        internal byte[] Data { get; }

        public static Allocation CreateTyped(RenderScript rs, Type type, AllocationUsage usage)
        {
            return new Allocation(type);
        }

        /// <summary>
        /// Copies the bytes in without checking the element type (as many as fit).
        /// </summary>
        public void CopyFromUnchecked(byte[] d)
        {
            System.Array.Copy(d, Data, System.Math.Min(d.Length, Data.Length));
        }

        /// <summary>
        /// Copies RGBA cells into the bitmap's pixels.
        /// </summary>
        public void CopyTo(Bitmap b)
        {
            for (int i = 0; i < b.Width * b.Height && i * 4 + 3 < Data.Length; i++)
                b.Pixels[i] = Data[i * 4 + 3] << 24 | Data[i * 4] << 16 | Data[i * 4 + 1] << 8 | Data[i * 4 + 2];
        }
    }
}
