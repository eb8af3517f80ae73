using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Event arguments carrying received audio data.
    /// </summary>
    public class AudioDataReceivedArgs : EventArgs
    {
        /// <summary>
        /// The received audio data.
        /// </summary>
        public AudioData Data { get; private set; }

        /// <summary>
        /// Data can only be set here. The property's setter is private.
        /// </summary>
        public AudioDataReceivedArgs(AudioData data)
        {
            Data = data;
        }
    }
}
