/*
 * Implements the phone line and SIP client interfaces without any SIP traffic. Its properties have
 * private setters that nothing here calls, so they keep their default values. Dispose and
 * SendInstantMessage have empty bodies. The only behaviour is the two public On methods, which let
 * a caller raise RegistrationStateChanged and LocalEndPointChanged by hand to drive code that
 * listens to a line.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class MockPhoneLine : IPhoneLine, ISIPClient, ISIPClientConfigurable
    {
        public bool DoNotDisturb { get; set; }

        public bool AutoAnswer { get; set; }

        public ISIPClientConfiguration Config { get; private set; }

        public RegInfo RegistrationInfo { get; private set; }

        /// <summary>
        /// Virtual, so a derived class can report a chosen registration state.
        /// </summary>
        public virtual RegState RegState { get; private set; }

        public ISourceIdentifier SourceIdentifier { get; set; }

        public PropertyCollection CustomProperties { get; private set; }
        #region [Events]

        /// <summary>
        /// Occurs when phone line state is changed.
        /// </summary>
        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
        #endregion

        public IInstantMessageManager InstantMessaging { get; private set; }

        public SIPAccount SIPAccount { get; private set; }

        /// <summary>
        /// Occurs when the local endpoint is changed.
        /// </summary>
        public event EventHandler<VoIPEventArgs<IPEndPoint>> LocalEndPointChanged;

        public event EventHandler<InstantMessage> InstantMessageReceived;

        public event EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;

        public void SendInstantMessage(InstantMessage message)
        {

        }

        public IEnumerable<IPhoneCall> PhoneCalls { get; private set; }

        public ISIPSubscriptionManager Subscription { get; private set; }

        public void Dispose()
        {

        }

        /// <summary>
        /// The handler is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        public void OnPhoneLineStateChanged(RegistrationStateChangedArgs args)
        {
            EventHandler<RegistrationStateChangedArgs> eh = RegistrationStateChanged;
            if (eh != null)
                eh(this, args);
        }

        /// <summary>
        /// Wraps the given endpoint, null included, in VoIPEventArgs for listeners.
        /// </summary>
        public void OnLocalEndPointChanged(IPEndPoint endpoint)
        {
            EventHandler<VoIPEventArgs<IPEndPoint>> eh = LocalEndPointChanged;
            if (eh != null)
                eh(this, new VoIPEventArgs<IPEndPoint>(endpoint));
        }
    }
}
