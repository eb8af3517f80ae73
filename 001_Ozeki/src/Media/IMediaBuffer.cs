using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Gathers media bytes put in and gives them out in frames.
    /// </summary>
    public interface IMediaBuffer : IDisposable
    {
        void Put(byte[] data);

        /// <summary>
        /// The next frame, or null if none is ready.
        /// </summary>
        byte[] Get();
    }
}
