namespace Ozeki.Media
{
    /// <summary>
    /// Represents a sender to use for custom AudioData objects
    /// </summary>
    public class GenericAudioSender : AudioSender
    {
        /// <summary>
        /// This returns a default format. Frames passed to Send carry their own format.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            return new AudioFormat();
        }

        #region Send audio data

        /// <summary>
        /// Sends the passed AudioData object through the defined AudioFormat
        /// </summary>
        /// <param name="data">The object containing the audio samples</param>
        public void Send(AudioData data)
        {
            // The frame is forwarded as it is, with no format check or conversion.
            SendMediaData(data);
        } 
        #endregion
    }
}
