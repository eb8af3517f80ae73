using System.IO;
using System.Text;
using Ozeki.Media;

namespace Ozeki
{
    /// <summary>
    /// Forwards the video it gets to a web page as a motion JPEG stream (multipart/x-mixed-replace
    /// with the Boundary): it keeps the last frame (a default image before the first), and WriteFrame
    /// writes it as the next part of the page's response.
    /// </summary>
    public abstract class OzMJPEGVideoReceiver_ForwardToWebpage : VideoReceiver
    {
        public const string Boundary = "frame";

        /// <summary>
        /// The picture that the next part shows.
        /// </summary>
        protected byte[] _lastValidData;

        protected OzMJPEGVideoReceiver_ForwardToWebpage()
        {
            CreateDefaultImage();
        }

        protected abstract void CreateDefaultImage();

        /// <summary>
        /// Writes the part header and the picture into the output; stream is a buffer for the picture.
        /// </summary>
        protected abstract void WriteImageToOutputStream(MemoryStream stream, Stream outputStream);

        /// <summary>
        /// Writes the current picture as the next part of the stream.
        /// </summary>
        public void WriteFrame(Stream outputStream)
        {
            using (var stream = new MemoryStream())
                WriteImageToOutputStream(stream, outputStream);
        }

        protected static byte[] GetArrayCopy(byte[] array)
        {
            return array == null ? new byte[0] : (byte[])array.Clone();
        }

        /// <summary>
        /// The header of a part holding an image of the length.
        /// </summary>
        protected static byte[] GetHeader(long length)
        {
            return Encoding.ASCII.GetBytes("--" + Boundary + "\r\nContent-Type: image/jpeg\r\nContent-Length: " + length + "\r\n\r\n");
        }
    }
}
