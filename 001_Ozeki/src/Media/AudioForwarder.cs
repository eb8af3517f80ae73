using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Class AudioForwarder make the whole receiving processing easier by allowing more than one medias to use the incoming audio media at once
    /// right after it is fully decoded. The AudioForwarder does this by directing the decoded packet into all of the medias connected to it, in the same order as how they are connected.
    /// </summary>
    public class AudioForwarder : AudioHandler
    {
        /// <summary>
        /// Falls back to a default AudioFormat when no receive format has been set.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            if (ReceiveFormats != null && ReceiveFormats.Count > 0)
                return ReceiveFormats[0];
            return new AudioFormat();
        }

        /// <summary>
        /// Packets pass on unchanged and are not copied or converted.
        /// </summary>
        public override void OnDataReceived(object sender, AudioData data)
        {
            SendData(data);
        }

        public AudioForwarder() : base(null)
        {
        }
    }
}
