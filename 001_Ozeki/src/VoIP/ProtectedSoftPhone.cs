/*
 * Sits in front of another ISoftPhone and keeps one ProtectedPhoneLine for each underlying
 * AbstractPhoneLine in a concurrent dictionary. Lines passed in by the caller are unwrapped before
 * they reach the inner softphone, and lines coming back are wrapped through Protect, so the caller
 * only deals with wrappers. Each created or incoming call is added to its line's wrapper before it
 * is returned or raised. An entry leaves the map only when the line container reports that its
 * line was removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The softphone handed to the application: lines are given out wrapped in ProtectedPhoneLine
    /// (one wrapper per line), and every call made or received on a line is kept by the line's
    /// wrapper until it ends. Everything else goes to the wrapped softphone.
    /// </summary>
    internal class ProtectedSoftPhone : ISoftPhone
    {
        private readonly ISoftPhone _softPhone;
        /// <summary>
        /// The key is always the unwrapped line, so a lookup by a wrapper or by the raw line finds
        /// the same entry.
        /// </summary>
        private readonly ConcurrentDictionary<AbstractPhoneLine, ProtectedPhoneLine> _lines;

        public ProtectedSoftPhone(ISoftPhone softPhone, PhoneLineContainer lineContainer)
        {
            _softPhone = softPhone;
            _lines = new ConcurrentDictionary<AbstractPhoneLine, ProtectedPhoneLine>();
            _softPhone.IncomingCall += SoftPhone_IncomingCall;
            // A line that leaves the container (registration error or disposed) loses its wrapper.
            lineContainer.PhoneLineRemoved += (sender, e) =>
            {
                ProtectedPhoneLine removed;
                // TryRemove does nothing for a line that was never wrapped.
                _lines.TryRemove(e.Item, out removed);
            };
        }

        public event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;

        private void SoftPhone_IncomingCall(object sender, VoIPEventArgs<IPhoneCall> e)
        {
            // The call is added to the wrapper before the application's handler runs, so it is
            // already tracked when the handler sees it; the same args are passed on.
            Protect(e.Item.PhoneLine).AddCall(e.Item);
            var handler = IncomingCall;
            if (handler != null)
                handler(this, e);
        }

        private ProtectedPhoneLine Protect(IPhoneLine line)
        {
            AbstractPhoneLine phoneLine = Unwrap(line) as AbstractPhoneLine;
            // GetOrAdd creates the wrapper on first use; if two threads race, the factory may run
            // twice, but only one wrapper is stored and both callers get that one.
            return _lines.GetOrAdd(phoneLine, l => new ProtectedPhoneLine(l));
        }

        private static IPhoneLine Unwrap(IPhoneLine line)
        {
            // Only one level is removed, and only from a ProtectedPhoneLine; any other line passes
            // through unchanged.
            ProtectedPhoneLine protectedLine = line as ProtectedPhoneLine;
            return protectedLine != null ? protectedLine.Line : line;
        }

        private IPhoneCall Track(IPhoneLine line, IPhoneCall call)
        {
            // A null call, meaning the inner softphone could not make it, is returned without
            // creating or touching a wrapper.
            if (call != null)
                Protect(line).AddCall(call);
            return call;
        }

        public void Close()
        {
            // Detached before the inner Close, so a call arriving during shutdown is neither
            // tracked nor raised here.
            _softPhone.IncomingCall -= SoftPhone_IncomingCall;
            _softPhone.Close();
        }

        public IPhoneCall CreateCallObject(IPhoneLine line, string dial)
        {
            // The inner softphone gets the raw line, while the caller's line, wrapped or not,
            // decides which wrapper tracks the call.
            return Track(line, _softPhone.CreateCallObject(Unwrap(line), dial));
        }

        public IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParams)
        {
            return Track(line, _softPhone.CreateCallObject(Unwrap(line), dialParams));
        }

        public IPhoneCall CreateDirectIPCallObject(IPhoneLine iline, DirectIPDialParameters dialParams, string remoteAddress)
        {
            return Track(iline, _softPhone.CreateDirectIPCallObject(Unwrap(iline), dialParams, remoteAddress));
        }

        public IPhoneLine CreatePhoneLine(SIPAccount sipAccount)
        {
            // Whatever line the inner softphone returns is wrapped, or its existing wrapper is
            // reused.
            return Protect(_softPhone.CreatePhoneLine(sipAccount));
        }

        public IPhoneLine CreatePhoneLine(PhoneLineConfiguration config)
        {
            return Protect(_softPhone.CreatePhoneLine(config));
        }

        public IPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config)
        {
            return Protect(_softPhone.CreateDirectIPPhoneLine(config));
        }

        public void RegisterPhoneLine(IPhoneLine phoneLine)
        {
            // Register and unregister must get the raw line, because NewSoftphone casts it to
            // AbstractPhoneLine.
            _softPhone.RegisterPhoneLine(Unwrap(phoneLine));
        }

        public void UnregisterPhoneLine(IPhoneLine phoneLine)
        {
            _softPhone.UnregisterPhoneLine(Unwrap(phoneLine));
        }

        public void EnableServerNameValidation(bool validate = true)
        {
            // This and the remaining members pass straight through to the inner softphone; they
            // involve no line or call.
            _softPhone.EnableServerNameValidation(validate);
        }

        public void BeginNatDiscovery(string localAddress, NatDiscoveryCallback callback)
        {
            _softPhone.BeginNatDiscovery(localAddress, callback);
        }

        public void BeginNatDiscovery(string localAddress, string stunServerAddress, NatDiscoveryCallback callback)
        {
            _softPhone.BeginNatDiscovery(localAddress, stunServerAddress, callback);
        }

        public VideoQuality VideoEncoderQuality
        {
            get { return _softPhone.VideoEncoderQuality; }
            set { _softPhone.VideoEncoderQuality = value; }
        }

        public IEnumerable<CodecInfo> Codecs
        {
            get { return _softPhone.Codecs; }
        }

        public void EnableCodec(int payloadType)
        {
            _softPhone.EnableCodec(payloadType);
        }

        public void EnableCodec(CodecPayloadType payloadType)
        {
            _softPhone.EnableCodec(payloadType);
        }

        public void DisableCodec(int payloadType)
        {
            _softPhone.DisableCodec(payloadType);
        }

        public void DisableCodec(CodecPayloadType payloadType)
        {
            _softPhone.DisableCodec(payloadType);
        }

        public void SetSIPMessageManipulator(ISIPMessageManipulator manipulator)
        {
            _softPhone.SetSIPMessageManipulator(manipulator);
        }

        public void SetSDPMessageManipulator(ISDPMessageManipulator manipulator)
        {
            _softPhone.SetSDPMessageManipulator(manipulator);
        }

        public void SetPortRange(int min, int max)
        {
            _softPhone.SetPortRange(min, max);
        }
    }
}
