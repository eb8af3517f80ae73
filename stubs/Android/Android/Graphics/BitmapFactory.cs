// Stand-in for the Android API: Android.Graphics.BitmapFactory. Decodes PNG; for other formats (and
// missing files) it returns null, as Android does for what it cannot decode.
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var file = Resources.FindFile(id);
            return file == null ? null : DecodeFile(file);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeStream(new MemoryStream(data, offset, length));
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
                return null;
            using (var stream = File.OpenRead(pathName))
                return DecodeStream(stream);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            return PngCodec.Decode(stream);
        }
    }
}
