/*
 * Adds CopyTo extension methods that validate both streams, then copy from the source's current
 * position to its end in fixed-size chunks. Both overloads share the same checks and loop; the
 * first uses a 4096-byte buffer.
 */
using System;
using System.IO;

namespace Ozeki.Common {
    public static class StreamExtension {
        private static void InternalCopyTo(Stream source, Stream destination, int bufferSize) {
            int length;
            byte[] array = new byte[bufferSize];
            // A Read returning 0 marks the end of the stream. Each Write passes only the bytes
            // just read, so a short final read is not padded. Neither stream is flushed or
            // rewound.
            while ((length = source.Read(array, 0, array.Length)) != 0)
                destination.Write(array, 0, length);
        }
        public static void CopyTo(this Stream source, Stream destination) {
            if (destination == null)
                throw new ArgumentNullException("destination");
            // A stream that can neither read nor write is treated as closed. This is checked
            // before capability, so a closed stream raises ObjectDisposedException rather than
            // NotSupportedException.
            if (!source.CanRead && !source.CanWrite)
                throw new ObjectDisposedException((string)null, "ObjectDisposed_StreamClosed");
            if (!destination.CanRead && !destination.CanWrite)
                throw new ObjectDisposedException("destination", "ObjectDisposed_StreamClosed");
            if (!source.CanRead)
                throw new NotSupportedException("NotSupported_UnreadableStream");
            if (!destination.CanWrite)
                throw new NotSupportedException("NotSupported_UnwritableStream");
            InternalCopyTo(source, destination, 4096);
        }

        public static void CopyTo(this Stream source, Stream destination, int bufferSize) {
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "ArgumentOutOfRange_NeedPosNum");
            if (!source.CanRead && !source.CanWrite)
                throw new ObjectDisposedException((string)null, "ObjectDisposed_StreamClosed");
            if (!destination.CanRead && !destination.CanWrite)
                throw new ObjectDisposedException("destination", "ObjectDisposed_StreamClosed");
            if (!source.CanRead)
                throw new NotSupportedException("NotSupported_UnreadableStream");
            if (!destination.CanWrite)
                throw new NotSupportedException("NotSupported_UnwritableStream");
            InternalCopyTo(source, destination, bufferSize);
        }
    }
}
