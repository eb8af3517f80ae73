/*
 * Converts between encoded image bytes and Android bitmaps. Decoding uses BitmapFactory, and
 * encoding always produces PNG, so frames can travel through the pipeline as byte arrays.
 */
using System.Linq;

using Java.IO;
using Java.Nio;

using Android.Renderscripts;
using Android.Graphics;

namespace Ozeki.Droid
{
    public class OzAndroidBitmapConverter
    {
        public static Bitmap ByteArrayToObject(byte[] array)
        { 
            return  BitmapFactory.DecodeByteArray(array, 0, array.Length);
        }

        public static byte[] GetBytes(Bitmap obj)
        {
            if (obj == null) { return new byte[] { }; }
            using (var ms = new System.IO.MemoryStream())
            {
                // PNG is lossless, so the quality argument 0 does not lower the output quality.
                obj.Compress(Bitmap.CompressFormat.Png, 0, ms);
                return ms.ToArray();
            }
        }
    }
}
