/*
 * Chooses and drives the DTMF transport for a call, combining RTP telephone events and SIP INFO.
 * UpdateDTMFChannels passes the payload types from the media descriptions to the RTP handler.
 * UpdatePreferredSignallingMode then picks AutoMode from those types and the peer's allowed
 * methods. Outgoing digits go through a Start/Stop pair guarded by a single sending flag. Incoming
 * digits from either transport are merged into DtmfSignalStarted and DtmfSignalEnded.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DtmfManager
    {
        private CallRtpEventDtmfHandler _dtmf2833Handler;

        private CallInfoDtmfHandler _sipInfoHandler;

        /// <summary>
        /// Records whether the peer's allowed methods included INFO. The earlier value is kept when
        /// a later list is null or empty.
        /// </summary>
        private bool _supportsInfo;

        /// <summary>
        /// StartDTMFSignal sets this flag whatever the handler returns, except for an Auto request
        /// it cannot resolve. Only StopDTMFSignal clears it, so each Start must be followed by a
        /// Stop before another digit can be sent.
        /// </summary>
        private bool _sending;

        private object _sync;

        public DtmfManager(ILocalInfoManager infoManager)
        {
            this._sync = new object();
            this._sipInfoHandler = new CallInfoDtmfHandler(infoManager);
            this._sipInfoHandler.DtmfStarted += new EventHandler<DtmfInfo>(this.InfoDtmf_DtmfStarted);
            this._sipInfoHandler.DtmfEnded += new EventHandler<DtmfInfo>(this.InfoDtmf_DtmfEnded);
            this._dtmf2833Handler = new CallRtpEventDtmfHandler();
            this._dtmf2833Handler.DtmfSignalStarted += new EventHandler<DtmfInfo>(this.Dtmf2833Handler_DtmfSignalStarted);
            this._dtmf2833Handler.DtmfSignalEnded += new EventHandler<DtmfInfo>(this.Dtmf2833Handler_DtmfSignalEnded);
        }

        public event EventHandler<DtmfInfo> DtmfSignalStarted;

        public event EventHandler<DtmfInfo> DtmfSignalEnded;

        public DtmfSignalingMode AutoMode { get; private set; }

        public DtmfSignalingMode CurrentMode { get; private set; }

        /// <summary>
        /// This holds _sync for the whole call, and the Auto branch enters the same lock again
        /// through recursion, which Monitor locks allow for the owning thread. Example with
        /// AutoMode SIPINFO: Start(5, Auto) clears the flag and recurses with SIPINFO, which sets
        /// CurrentMode to SIPINFO and sends one INFO.
        /// </summary>
        public bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode)
        {
            lock (this._sync)
            {
                if (this._sending)
                {
                    return false;
                }
                this.CurrentMode = mode;
                this._sending = true;
                switch (mode)
                {
                    case DtmfSignalingMode.Auto:
                        this._sending = false;
                        if (this.AutoMode != DtmfSignalingMode.Auto)
                        {
                            return this.StartDTMFSignal(signal, this.AutoMode);
                        }
                        // AutoMode is only ever set to RFC2833, SIPINFO or InBand, so an Auto
                        // value here leaves nothing to send, and the flag stays clear.
                        return false;

                    case DtmfSignalingMode.RFC2833:
                        return this._dtmf2833Handler.StartDTMFSignal(signal);

                    case DtmfSignalingMode.SIPINFO:
                        return this._sipInfoHandler.SendDTMFSignal(signal);

                    case DtmfSignalingMode.InBand:
                        return false;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Returns 0 if nothing is being sent. For SIPINFO the result is the fixed INFO duration,
        /// and for RFC2833 it is whatever the RTP sender reports on stop. Any other mode just
        /// clears the flag.
        /// </summary>
        public int StopDTMFSignal(DtmfNamedEvents signal)
        {
            lock (this._sync)
            {
                if (!this._sending)
                {
                    return 0;
                }
                this._sending = false;
                switch (this.CurrentMode)
                {
                    case DtmfSignalingMode.RFC2833:
                        return this._dtmf2833Handler.StopDTMFSignal(signal);

                    case DtmfSignalingMode.SIPINFO:
                        return this._sipInfoHandler.StopDTMFSignal(signal);
                }
                return 0;
            }
        }

        public void UpdatePreferredSignallingMode(IEnumerable<string> allowedMethods)
        {
            lock (this._sync)
            {
                this.AutoMode = this.GetPreferredSignallingMode(allowedMethods);
            }
        }

        /// <summary>
        /// RFC2833 is preferred when both sides advertised a telephone-event payload type, then
        /// SIPINFO if the peer allows INFO, and otherwise InBand. The payload types are read at
        /// call time, so UpdateDTMFChannels must run first. Example: local 101, remote 0 and
        /// allowed methods [INVITE, INFO] give SIPINFO.
        /// </summary>
        private DtmfSignalingMode GetPreferredSignallingMode(IEnumerable<string> allowedMethods)
        {
            if (allowedMethods != null)
            {
                List<string> list = allowedMethods.ToList<string>();
                if (list.Count > 0)
                {
                    this._supportsInfo = list.Contains("INFO");
                }
            }
            if ((this._dtmf2833Handler.LocalDTMFPayloadType != 0) && (this._dtmf2833Handler.RemoteDTMFPayloadType != 0))
            {
                return DtmfSignalingMode.RFC2833;
            }
            if (this._supportsInfo)
            {
                return DtmfSignalingMode.SIPINFO;
            }
            return DtmfSignalingMode.InBand;
        }

        public void UpdateDTMFChannels(MediaDescription localMD, MediaDescription remoteMD, IMediaChannel mediaChannel)
        {
            this._dtmf2833Handler.UpdateDTMFChannels(localMD, remoteMD, mediaChannel);
        }

        public void ReceiveRTPEvent(byte[] data, int payloadType)
        {
            this._dtmf2833Handler.ReceiveRTPEvent(data, payloadType);
        }

        private void Dtmf2833Handler_DtmfSignalStarted(object sender, DtmfInfo e)
        {
            this.OnDtmfStarted(e);
        }

        private void Dtmf2833Handler_DtmfSignalEnded(object sender, DtmfInfo e)
        {
            this.OnDtmfStopped(e);
        }

        /// <summary>
        /// Queues a digit received by INFO. The handler plays queued digits one at a time and
        /// reports them through the merged events.
        /// </summary>
        public void AddInfoSignal(DtmfSignal dtmfSignal)
        {
            this._sipInfoHandler.AddSignal(dtmfSignal);
        }

        private void InfoDtmf_DtmfEnded(object sender, DtmfInfo e)
        {
            this.OnDtmfStopped(e);
        }

        private void InfoDtmf_DtmfStarted(object sender, DtmfInfo e)
        {
            this.OnDtmfStarted(e);
        }

        private void OnDtmfStarted(DtmfInfo e)
        {
            EventHandler<DtmfInfo> dtmfSignalStarted = this.DtmfSignalStarted;
            if (dtmfSignalStarted != null)
            {
                dtmfSignalStarted(this, e);
            }
        }

        private void OnDtmfStopped(DtmfInfo e)
        {
            EventHandler<DtmfInfo> dtmfSignalEnded = this.DtmfSignalEnded;
            if (dtmfSignalEnded != null)
            {
                dtmfSignalEnded(this, e);
            }
        }

        /// <summary>
        /// This manager is detached from both handlers before they are closed, so nothing they
        /// raise during shutdown reaches DtmfManager's subscribers.
        /// </summary>
        public void Close()
        {
            this._sipInfoHandler.DtmfStarted -= new EventHandler<DtmfInfo>(this.InfoDtmf_DtmfStarted);
            this._sipInfoHandler.DtmfEnded -= new EventHandler<DtmfInfo>(this.InfoDtmf_DtmfEnded);
            this._sipInfoHandler.Close();

            this._dtmf2833Handler.DtmfSignalStarted -= new EventHandler<DtmfInfo>(this.Dtmf2833Handler_DtmfSignalStarted);
            this._dtmf2833Handler.DtmfSignalEnded -= new EventHandler<DtmfInfo>(this.Dtmf2833Handler_DtmfSignalEnded);
            this._dtmf2833Handler.Close();
        }
    }
}
