/*
 * Audio handler that sends each received audio chunk straight back out through SendData, reporting
 * the first receive format or, when there is none, a default AudioFormat.
 */
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class ThirdPartyAudioSenderReceiver: AudioHandler
    {
        public override Ozeki.Media.AudioFormat GetAudioFormat()
        {
            if (ReceiveFormats != null && ReceiveFormats.Count > 0)
                return ReceiveFormats[0];

            return new Ozeki.Media.AudioFormat();
        }

        public override void OnDataReceived(object sender, AudioData data)
        {
            SendData(data);
        }

        public ThirdPartyAudioSenderReceiver() : base((List<Ozeki.Media.AudioFormat>)null){}
    }
}
