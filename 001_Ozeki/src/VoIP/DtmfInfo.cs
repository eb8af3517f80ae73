namespace Ozeki.VoIP
{
    /// <summary>
    /// A keypad tone received or ended in a call, with the way it came (RTP event or SIP INFO).
    /// </summary>
    public class DtmfInfo
    {
        public DtmfSignal Signal { get; private set; }

        public DtmfSignalingMode SignalingMode { get; private set; }

        public DtmfInfo(DtmfSignal signal, DtmfSignalingMode signalingMode)
        {
            Signal = signal;
            SignalingMode = signalingMode;
        }
    }
}
