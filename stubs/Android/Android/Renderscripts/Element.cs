// Stand-in for the Android API: Android.Renderscripts.Element, the type of one cell of an allocation.
namespace Android.Renderscripts
{
    public class Element : Java.Lang.Object
    {
        Element(int bytes)
        {
            Bytes = bytes;
        }

        /// <summary>
        /// The size of one cell in bytes.
        /// </summary>
        internal int Bytes { get; }

        public static Element U8(RenderScript rs)
        {
            return new Element(1);
        }

        public static Element U8_4(RenderScript rs)
        {
            return new Element(4);
        }

        public static Element RGBA_8888(RenderScript rs)
        {
            return new Element(4);
        }
    }
}
