// Stand-in for the Android API: Android.Content.Res.AssetFileDescriptor, an opened piece of content.
using System.IO;

namespace Android.Content.Res
{
    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        readonly byte[] _content;

        internal AssetFileDescriptor(byte[] content)
        {
            _content = content;
        }

        public Stream CreateInputStream()
        {
            return new MemoryStream(_content, false);
        }
    }
}
