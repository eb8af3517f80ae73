/*
 * Sends and receives DTMF as RTP telephone events. UpdateDTMFChannels reads the telephone-event
 * payload type from both media descriptions. After that, the sender emits on the remote side's
 * type, and incoming packets are accepted only on the local type. The receiver's start and end
 * notifications are rewrapped as DtmfInfo tagged RFC2833 and raised again.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using System;

    public class CallRtpEventDtmfHandler
    {
        private RTPEventSender _sender;

        private RTPEventReceiver _receiver;

        /// <summary>
        /// This is zero until UpdateDTMFChannels runs, and stays zero when a description offers no
        /// telephone-event codec. DtmfManager treats nonzero values on both sides as RFC2833
        /// support.
        /// </summary>
        public int RemoteDTMFPayloadType { get; private set; }

        public int LocalDTMFPayloadType { get; private set; }

        public event EventHandler<DtmfInfo> DtmfSignalStarted;

        public event EventHandler<DtmfInfo> DtmfSignalEnded;

        public CallRtpEventDtmfHandler()
        {
            this._sender = new RTPEventSender(20);
            this._receiver = new RTPEventReceiver();
            this._receiver.DtmfSignalStarted += new EventHandler<GenericEventArgs<int>>(this.Receiver_DtmfSignalStarted);
            this._receiver.DtmfSignalEnded += new EventHandler<GenericEventArgs<DtmfSignal>>(this.Receiver_DtmfSignalEnded);
        }

        /// <summary>
        /// Packets whose payload type differs from LocalDTMFPayloadType are dropped without notice.
        /// </summary>
        public void ReceiveRTPEvent(byte[] data, int payloadType)
        {
            if (payloadType != this.LocalDTMFPayloadType)
            {
                return;
            }
            this._receiver.DTMFDataReceived(data);
        }

        public bool StartDTMFSignal(DtmfNamedEvents signal)
        {
            return this._sender.StartDtmf((int) signal);
        }

        public int StopDTMFSignal(DtmfNamedEvents signal)
        {
            return this._sender.StopDtmf((int) signal);
        }

        /// <summary>
        /// Both payload types are set first, and then the sender gets the channel with the remote
        /// type, because outgoing events must use the number the remote side advertised.
        /// </summary>
        public void UpdateDTMFChannels(MediaDescription localMediaDescription, MediaDescription remoteMediaDescription, IMediaChannel mediaChannel)
        {
            this.LocalDTMFPayloadType = this.GetDtmfPayloadType(localMediaDescription);
            this.RemoteDTMFPayloadType = this.GetDtmfPayloadType(remoteMediaDescription);
            this._sender.UpdateChannels(mediaChannel, this.RemoteDTMFPayloadType);
        }

        public void Close()
        {
            this._receiver.DtmfSignalStarted -= new EventHandler<GenericEventArgs<int>>(this.Receiver_DtmfSignalStarted);
            this._receiver.DtmfSignalEnded -= new EventHandler<GenericEventArgs<DtmfSignal>>(this.Receiver_DtmfSignalEnded);
            this._sender.Close();
        }

        /// <summary>
        /// Returns the payload number of the first codec named exactly telephone-event
        /// (case-sensitive) in any voice channel, or 0 if there is none. Example: a voice channel
        /// listing PCMU 0 and telephone-event 101 yields 101, and a video-only description yields
        /// 0.
        /// </summary>
        private int GetDtmfPayloadType(MediaDescription mediaDescription)
        {
            foreach (MediaChannelDescription description in mediaDescription.MediaChannels)
            {
                if (description.MediaType == MediaType.Voice)
                {
                    foreach (CodecDescription description2 in description.SupportedCodecs)
                    {
                        if (description2.Name.Equals("telephone-event"))
                        {
                            return description2.CodecPayloadType;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The receiver reports only the event code at start, so the signal is built with duration
        /// 0. The end event carries the full DtmfSignal.
        /// </summary>
        private void Receiver_DtmfSignalStarted(object sender, GenericEventArgs<int> e)
        {
            DtmfInfo dtmfInfo = new DtmfInfo(new DtmfSignal(e.Item, 0), DtmfSignalingMode.RFC2833);
            EventHandler<DtmfInfo> dtmfSignalStarted = this.DtmfSignalStarted;
            if (dtmfSignalStarted != null)
            {
                dtmfSignalStarted(this, dtmfInfo);
            }
        }

        private void Receiver_DtmfSignalEnded(object sender, GenericEventArgs<DtmfSignal> e)
        {
            DtmfInfo dtmfInfo = new DtmfInfo(e.Item, DtmfSignalingMode.RFC2833);
            EventHandler<DtmfInfo> dtmfSignalEnded = this.DtmfSignalEnded;
            if (dtmfSignalEnded != null)
            {
                dtmfSignalEnded(this, dtmfInfo);
            }
        }
    }
}
