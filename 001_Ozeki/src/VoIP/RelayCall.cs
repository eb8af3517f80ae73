/*
 * Wraps one leg of a relayed PBX call. At construction it attaches audio and video senders and
 * receivers to the leg and subscribes to the leg's DTMF, instant message, info, call-type and
 * media-timeout events, re-raising each with the RelayCall as sender. Control operations such as
 * answer, reject, hold, unhold, hang-up, call-type change and PBX close are serialised on one lock
 * object. Close must be called to unsubscribe those handlers and dispose the media objects, and
 * ClosePBXCall removes the leg from the shared container by the Call-ID of its own side.
 */
using Ozeki.Common;
using Ozeki.Media;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class RelayCall
    {
        private IPBXSessionCall _call;
        private MediaConnector _mediaConnector;
        private RelayPBXCallContainer _relayCallContainer;
        /// <summary>
        /// This picks whether ClosePBXCall removes the session's caller or callee Call-ID from the
        /// container.
        /// </summary>
        private bool _isCaller;
        /// <summary>
        /// This lock serialises state-changing calls on the wrapped leg and the swapping of
        /// sessions.
        /// </summary>
        private Object _sync;

        public P2PSessionImpl Session { get; private set; }
        public PhoneCallAudioReceiver AudioReceiver { get; private set; }
        public PhoneCallVideoReceiver VideoReceiver { get; private set; }
        public PhoneCallAudioSender AudioSender { get; private set; }
        public PhoneCallVideoSender VideoSender { get; private set; }

        internal CodecDetector CodecDetector { get; private set; }

        public event EventHandler<DtmfInfo> DtmfStarted;
        public event EventHandler<DtmfInfo> DtmfReceived;
        public event EventHandler<InstantMessage> InstantMessageReceived;
        public event EventHandler<InfoData> InfoDataReceived;
        public event EventHandler<CallTypeEventArgs> CallTypeChanged;
        /// <summary>
        /// A media channel of the leg's media session received nothing for the time its
        /// inactivity policy allows.
        /// </summary>
        public event EventHandler<MediaDataTimedOutEventArgs> MediaSessionMediaDataTimedOut;

        /// <summary>
        /// This is null when the leg does not have the nested local-call shape, and in that case no
        /// timeout handler is attached or detached.
        /// </summary>
        private MediaSession _mediaSession;

        /// <summary>
        /// The casts unwrap nested call objects down to the local call. If any step yields null,
        /// the resulting exception is caught and the call does nothing.
        /// </summary>
        internal void EnsureRinging()
        {
            try {
                var localCall = _call as PBXLocalCall;
                var lcw = localCall.InnerCall as LocalCallWrapper;
                var lc = lcw.InnerCall as LocalCall;
                lc.EnsureRinging();
            }
            catch (Exception)
            {
             
            }
        }

        internal RelayCall(IPBXSessionCall call, P2PSessionImpl session,
            RelayPBXCallContainer relayContainer, bool isCaller)
        {
            _isCaller = isCaller;
            _call = call;
            _relayCallContainer = relayContainer;
            Session = session;
            _sync = new Object();

            // The codec detector is built before the media and events are set up, and Close closes
            // it.
            CodecDetector = new CodecDetector(_call);

            CreateMedia();

            _call.DtmfStarted += Call_DtmfStarted;
            _call.DtmfReceived += Call_DtmfReceived;
            _call.InstantMessageReceived += Call_InstantMessageReceived;
            _call.InfoDataReceived += Call_InfoDataReceived;
            _call.CallTypeChanged += Call_CallTypeChanged;

            // The timeout subscription is kept in a field so Close can detach it from the same
            // session object.
            _mediaSession = GetMediaSession();
            if (_mediaSession != null)
                _mediaSession.MediaDataTimedOut += MediaSession_MediaDataTimedOut;
        }

        /// <summary>
        /// The media session of the local call inside the PBXLocalCall / LocalCallWrapper shells;
        /// null for any other shape.
        /// </summary>
        private MediaSession GetMediaSession()
        {
            var pbxCall = _call as LocalCallWrapper;
            var wrapper = pbxCall != null ? pbxCall.InnerCall as LocalCallWrapper : null;
            var localCall = wrapper != null ? wrapper.InnerCall as LocalCall : null;
            return localCall != null ? localCall.MediaSession as MediaSession : null;
        }

        private void MediaSession_MediaDataTimedOut(object sender, MediaDataTimedOutEventArgs e)
        {
            // The handler is copied first so that a subscriber removed on another thread cannot
            // null it between the check and the call.
            var handler = MediaSessionMediaDataTimedOut;
            if (handler != null)
                handler(this, e);
        }

        private void Call_InstantMessageReceived(object sender, InstantMessage e)
        {
            if (InstantMessageReceived != null)
                InstantMessageReceived(this, e);
        }

        private void Call_DtmfStarted(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            // Only the DtmfInfo inside the VoIP event args is passed on, with this RelayCall as
            // sender.
            if (DtmfStarted != null)
                DtmfStarted(this, e.Item);
        }

        private void Call_DtmfReceived(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            if (DtmfReceived != null)
                DtmfReceived(this, e.Item);
        }

        private void Call_InfoDataReceived(object sender, VoIPEventArgs<InfoData> e)
        {
            if (InfoDataReceived != null)
                InfoDataReceived(this, e.Item);
        }

        private void Call_CallTypeChanged(object sender, CallTypeEventArgs e)
        {
            if (CallTypeChanged != null)
                CallTypeChanged(this, e);
        }

        internal void Accept(IEnumerable<MediaType> mediaTypes)
        {
            CallType callType = CallType.Audio;

            // For example, a list holding audio and video answers as AudioVideo, and any list
            // without video answers as Audio.
            if (mediaTypes.Contains(MediaType.Video))
                callType = CallType.AudioVideo;

            lock (_sync) {
                _call.Answer(callType);
            }
        }

        internal void Reject(int statusCode)
        {
            lock (_sync) {
                // The status code argument is not passed to the wrapped call.
                _call.Reject();
            }
        }

        internal void Cancel()
        {
            lock (_sync) {
                _call.HangUp();
            }
        }

        public void Close()
        {
            _call.DtmfStarted -= Call_DtmfStarted;
            _call.DtmfReceived -= Call_DtmfReceived;
            _call.InstantMessageReceived -= Call_InstantMessageReceived;
            _call.InfoDataReceived -= Call_InfoDataReceived;
            _call.CallTypeChanged -= Call_CallTypeChanged;
            if (_mediaSession != null)
                _mediaSession.MediaDataTimedOut -= MediaSession_MediaDataTimedOut;

            CodecDetector.Close();
            DisposeMedia();
        }

        private void CreateMedia()
        {
            AudioSender = new PhoneCallAudioSender();
            AudioReceiver = new PhoneCallAudioReceiver();
            VideoSender = new PhoneCallVideoSender();
            VideoReceiver = new PhoneCallVideoReceiver();
            _mediaConnector = new MediaConnector();

            AudioSender.AttachToCall(_call);
            AudioReceiver.AttachToCall(_call);
            VideoSender.AttachToCall(_call);
            VideoReceiver.AttachToCall(_call);
        }

        private void DisposeMedia()
        {
            lock (_sync) {
                // The connector is set to null after disposal, so a second call skips it.
                if (_mediaConnector != null) {
                    _mediaConnector.Dispose();
                    _mediaConnector = null;
                }

                // Each media object is detached from the call before it is disposed.
                AudioSender.Detach();
                AudioSender.Dispose();

                AudioReceiver.Detach();
                AudioReceiver.Dispose();

                VideoSender.Detach();
                VideoSender.Dispose();

                VideoReceiver.Detach();
                VideoReceiver.Dispose();
            }
        }

        internal bool Hold()
        {
            lock (_sync) {
                // Hold is attempted only from InCall or RemoteHeld. In any other state nothing is
                // sent and the method returns false.
                if (_call.CallState != CallState.InCall &&
                    _call.CallState != CallState.RemoteHeld)
                    return false;

                _call.Hold();

                return true;
            }
        }

        internal bool Unhold()
        {
            lock(_sync) {
                // Unhold requires an in-call state that is also LocalHeld or InactiveHeld, meaning
                // this side placed the hold. A RemoteHeld leg returns false.
                if (!CallStateEx.IsInCall(_call.CallState))
                    return false;

                if (_call.CallState != CallState.LocalHeld &&
                    _call.CallState != CallState.InactiveHeld)
                    return false;

                _call.Unhold();
                return true;
            }
        }

        internal void HangUp()
        {
            lock (_sync) {
                _call.HangUp();
            }
        }

        internal void StartDtmf(DtmfInfo e)
        {
            _call.StartDTMFSignal((DtmfNamedEvents)e.Signal.Signal);
        }

        internal void StopDtmf(DtmfInfo e)
        {
            _call.StopDTMFSignal((DtmfNamedEvents)e.Signal.Signal);
        }

        internal bool ModifyCallType(CallType callType)
        {
            lock (_sync) {
                if (_call.CallState != CallState.InCall)
                    return false;

                // Asking for the call type already in use returns true without sending any
                // modification.
                if (_call.CallType == callType) {
                    return true;
                }
                else {
                    _call.ModifyCallType(callType);
                    return true;
                }
            }
        }

        internal void ClosePBXCall()
        {
            lock (_sync) {
                // Both CANCEL and BYE are sent on the leg before the container entry is dropped.
                _call.Cancel.SendCancel();
                _call.Bye.SendBye();

                if (_isCaller)
                    _relayCallContainer.TryRemove(Session.Caller.CallID);
                else
                    _relayCallContainer.TryRemove(Session.Callee.CallID);
            }
        }

        internal void SetSession(P2PSessionImpl newSession)
        {
            lock (_sync) {
                // The old session is closed before the new one subscribes, so the leg is never
                // tied to both sessions at once.
                Session.Close();
                Session = newSession;
                Session.SubscribeToEvents();
            }
        }

        internal void SendInfo(InfoData e)
        {
            _call.SendInfo(e);
        }

        internal void SendInstantMessage(InstantMessage e)
        {
            _call.SendInstantMessage(e.Content, e.ContentType);
        }

        internal void Ringing()
        {
        }
    }
}
