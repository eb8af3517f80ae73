/*
 * Adapts a SIP user agent client to the phone line base class. Most line properties read live
 * values from the client's instance info, so their protected setters discard writes. The
 * constructor adds the client to the user agent container and subscribes to its transport,
 * registration, instant messaging, registration info and close events. Each of these is forwarded
 * as the matching base-class event. When the client closes, handlers are detached and Disposed is
 * raised. Calls on the line are kept as keys of a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public sealed class PhoneLine : AbstractPhoneLine
    {
        #region [Properties & fields]

        private SIPUAC _sipClient;

        /// <summary>
        /// Supplies each added call an increasing number stored as its dictionary value. That value
        /// is not read in this file.
        /// </summary>
        private int counter;

        /// <summary>
        /// Used as a thread-safe set of calls. Only the keys matter to PhoneCalls and to message
        /// forwarding.
        /// </summary>
        private ConcurrentDictionary<AbstractLocalCall, int> phoneCallList;

        private UAInstanceContainer _uaContainer;

        public override IEnumerable<IPhoneCall> PhoneCalls
        {
            get
            {
                return this.phoneCallList.Keys.Cast<IPhoneCall>();
            }
        }

        public override string ID
        {
            get
            {
                // The client's UniqueID. PhoneLineContainer keys lines by the same value through
                // UAInstance, which returns this client.
                return this._sipClient.InstanceInfo.UniqueID;
            }
        }

        public override ISIPClientConfiguration Config
        {
            get
            {
                return this._sipClient.Config;
            }
        }

        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        /// <value></value>
        /// <returns>A <see cref="SIPClientID"/> class.</returns>
        public override SIPClientID ClientID { get { return this._sipClient.InstanceInfo.ClientID; } protected set { } }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value></value>
        /// <returns>The <see cref="RegState"/> class.</returns>
        public override RegState RegState
        {
            get
            {
                return this._sipClient.InstanceInfo.RegInfo.State;
            }
        }

        public override TransportInfo TransportInfo { get { return this._sipClient.InstanceInfo.Transport; } protected set { } }

        /// <summary>
        /// Availability is the client's IsActive flag. The empty setter ignores writes from the
        /// base class.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return this._sipClient.InstanceInfo.IsActive;
            }

            protected set
            {

            }
        }

        public override RegInfo RegistrationInfo
        {
            get
            {
                return _sipClient.InstanceInfo.RegInfo;
            }

            protected set
            {
                
            }
        }

        public override IInstantMessageManager InstantMessaging
        {
            get
            {
                return this._sipClient.InstantMessaging;
            }
        }

        public override ISourceIdentifier SourceIdentifier
        {
            get
            {
                return this._sipClient.SourceIdentifier;
            }

            set
            {
                this._sipClient.SourceIdentifier = value;
            }
        }

        #endregion

        #region [.Ctor]
        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneLine"/> class.
        /// </summary>
        public PhoneLine(SIPUAC sipLine, UAInstanceContainer uaContainer)
        {
            _sipClient = sipLine;
            // ExtensionID is the user name of the client's identity, and Type is always "SIP" for
            // this class.
            this.ExtensionID = sipLine.InstanceInfo.Identity.UserName;
            this.Type = "SIP";            
            this.SIPAccount = sipLine.Config.SIPAccount;
            this.DoNotDisturb = false;
            this.AutoAnswer = false;
            this.counter = 0;
            this._uaContainer = uaContainer;
            // Adds the client to the shared user agent container as soon as the line is built,
            // before any registration is sent.
            this._uaContainer.AddClient(this._sipClient);
            this.phoneCallList = new ConcurrentDictionary<AbstractLocalCall, int>();
            this.CustomProperties = new PropertyCollection();
            this.Subscription = new SIPSubscriptionManager(sipLine.Subscribe, this);
            this._sipClient.Transport.TransportChanged += new EventHandler<TransportInfo>(SipClient_TransportChanged);
            this._sipClient.Register.RegStateChanged += new EventHandler<RegistrationStateChangedArgs>(SipClient_RegStateChanged);
            this._sipClient.Register.NewRegister += new EventHandler(SipClient_NewRegister);
            this._sipClient.InstantMessaging.ResponseReceived += new EventHandler<SIPInstantMessageResult>(InstantMessaging_ResponseReceived);
            // Watches registration info so that a change of its "State" property is reported to
            // binding listeners as "RegState" on this line.
            this._sipClient.InstanceInfo.RegInfo.PropertyChanged += new PropertyChangedEventHandler(RegInfo_PropertyChanged);
            this._sipClient.Closed += new EventHandler(SipLine_Closed);
            this.Logger = _sipClient.Logger;
        }

        void InstantMessaging_ResponseReceived(object sender, SIPInstantMessageResult e)
        {
            // Every call currently on the line receives the instant message response; none is
            // filtered out by call.
            foreach (var call in phoneCallList.Keys)
            {
                call.OnInstantMessageResponseReceived(e);
            }
        }

        void RegInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                OnPropertyChanged("RegState");
            }
        }

        void SipClient_NewRegister(object sender, EventArgs e)
        {
            this.OnNewRegister();
        }

        void SipClient_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            this.OnRegistrationStateChanged(e);
        }

        protected override void OnRegistrationStateChanged(RegistrationStateChangedArgs args)
        {
            // RegistrationSucceeded is raised before the public RegistrationStateChanged, so
            // internal listeners see the success first.
            if (args.State == RegState.RegistrationSucceeded)
            {
                OnRegistrationSucceeded();
            }
            base.OnRegistrationStateChanged(args);
        }

        void SipClient_TransportChanged(object sender, TransportInfo e)
        {
            this.OnLocalEndPointChanged(e.LocalEndPoint);
        }

        void SipLine_Closed(object sender, EventArgs e)
        {
            // Removal with a new delegate instance works because delegates over the same method
            // and target compare equal.
            this._sipClient.Transport.TransportChanged -= new EventHandler<TransportInfo>(SipClient_TransportChanged);
            this._sipClient.Register.RegStateChanged -= new EventHandler<RegistrationStateChangedArgs>(SipClient_RegStateChanged);
            this._sipClient.Closed -= new EventHandler(SipLine_Closed);
            // Disposed is raised here and not in Dispose. Dispose only closes the client, and this
            // handler runs on the client's Closed event.
            OnDisposed();
        }

        public override void Dispose()
        {
            _sipClient.Close();
        }
        #endregion

        #region [IPhoneLine Interface Implementation]
        public override IUserAgentInstance UAInstance
        {
            get 
            {
                return this._sipClient;
            }
        }

        public override void AddPhoneCall(AbstractLocalCall call)
        {
            // TryAdd returns false for a call already present, so a duplicate is ignored, though
            // the counter has already advanced.
            this.phoneCallList.TryAdd(call, this.counter++);
        }

        public override void RemovePhoneCall(AbstractLocalCall call)
        {
            int val;
            // Removing a call that is not present leaves the dictionary unchanged.
            this.phoneCallList.TryRemove(call, out val);
        }


        public override void Register()
        {
            this._sipClient.Register.SendRegisterRequest();
        }

        public override bool Unregister()
        {
            return this._sipClient.Register.SendUnregisterRequest();
        }

        /// <summary>
        /// Copies the message fields into an InstantMessage and sends it through the client's
        /// instant messaging.
        /// </summary>
        public override void OnMessageReceived(Message message)
        {
            InstantMessage im = new InstantMessage(message.ID, message.Sender, message.Recipient, message.Content, message.ContentType);
            this.InstantMessaging.SendMessage(im);
        }

        #endregion
    }
}
