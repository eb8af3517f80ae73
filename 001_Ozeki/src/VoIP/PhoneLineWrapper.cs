using System;
using System.Net;

using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Special ILocalEndpoint implementation for observing PhoneLine changes.
    /// </summary>
    public class PhoneLineWrapper : AbstractPhoneLine
    {
        /// <summary>
        /// Gets the observed line object.
        /// </summary>
        /// <value>Wrapped PhoneLine object.</value>
        public AbstractPhoneLine Line { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ozeki.VoIP.PhoneLineWrapper"/> class with the given parameters.
        /// </summary>
        /// <param name='line'>
        /// Line to wrap.
        /// </param>
        public PhoneLineWrapper(AbstractPhoneLine line)
        {
            // The wrapper owns no state of its own: every member forwards to this line, and its
            // events are re-raised as this object's own events.
            Line = line;
            // Each subscription here is paired with an unsubscription in Dispose, so the wrapped
            // line does not keep calling into a disposed wrapper.
            Line.RegistrationSucceeded += Line_RegistrationSucceeded;
            Line.RegistrationStateChanged += Line_RegistrationStateChanged;
            Line.LocalEndPointChanged += Line_LocalEndPointChanged;
            Line.NewRegister += Line_NewRegister;
            Line.PropertyChanged += Line_PropertyChanged;
            Line.Disposed += Line_Disposed;
        }

        void Line_RegistrationSucceeded(object sender, EventArgs e)
        {
            OnRegistrationSucceeded();
        }

        void Line_Disposed(object sender, EventArgs e)
        {
            OnDisposed();
        }

        void Line_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the property name is passed on, so listeners see the change as coming from the
            // wrapper, not from the wrapped line.
            OnPropertyChanged(e.PropertyName);
        }

        void Line_NewRegister(object sender, EventArgs e)
        {
            OnNewRegister();
        }

        void Line_LocalEndPointChanged(object sender, VoIPEventArgs<IPEndPoint> e)
        {
            // The event argument is unwrapped to the bare endpoint before it is re-raised.
            OnLocalEndPointChanged(e.Item);
        }

        void Line_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            // The same argument object is passed on unchanged, so listeners of the wrapper and of
            // the line see identical state values.
            OnRegistrationStateChanged(e);
        }

        /// <summary>
        /// Gets the unique identifier of the line.
        /// </summary>
        /// <value>Unique string.</value>
        public override string ID
        {
            get { return Line.ID; }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the user is disturbed.
        /// </summary>
        /// <value><c>true</c> if the user don't want to disturb; otherwise, <c>false</c>.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.DoNotDisturb"/>
        public override bool DoNotDisturb
        {
            get { return Line.DoNotDisturb; }
            set { Line.DoNotDisturb = value; }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether automatically answer incoming calls immediately or not.
        /// </summary>
        /// <value><c>true</c> if should answer calls immediately; otherwise, <c>false</c>.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.AutoAnswer"/>
        public override bool AutoAnswer
        {
            get { return Line.AutoAnswer; }
            set { Line.AutoAnswer = value; }
        }
        
        /// <summary>
        /// Used the gets the line's configuration, if the configuration was set with the <see cref="Ozeki.VoIP.PhoneLine.SetConfig(ISIPClientConfiguration)"/> method.
        /// </summary>
        /// <value>The configuration of the line.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.SetConfig(ISIPClientConfiguration)"/>
        /// <seealso cref="Ozeki.VoIP.SIPClientConfiguration"/>
        /// <seealso cref="Ozeki.VoIP.NotifierConfiguration"/>
        public override ISIPClientConfiguration Config
        {
            get { return Line.Config; }
        }
        
        /// <summary>
        /// Gets or sets the SIP account of the line.
        /// </summary>
        /// <value>The SIP account of the line.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.SIPAccount"/>
        public override SIPAccount SIPAccount
        {
            // Reads always come from the wrapped line, so a value changed on the line shows up
            // here at once.
            get
            {
                return Line.SIPAccount;
            }

            // Intentionally empty: the base class requires a setter, but the value belongs to the
            // wrapped line and is never stored here.
            protected set
            { }
        }
        
        public override RegInfo RegistrationInfo
        {
            get
            {
                return Line.RegistrationInfo;
            }

            // Empty for the same reason as SIPAccount: registration info is read only from the
            // wrapped line.
            protected set
            { }
        }

        
        /// <summary>
        /// The current registration state of the line.
        /// </summary>
        /// <value>The registration state of the line.</value>
        /// <seealso cref="Ozeki.VoIP.RegState"/>
        public override RegState RegState
        {
            get
            {
                return Line.RegState;
            }
        }

        /// <summary>
        /// Gets the phone calls.
        /// </summary>
        /// <value>The list of IPhoneCall objects which belong to the line.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.PhoneCalls"/>
        /// <seealso cref="Ozeki.VoIP.IPhoneCall"/>
        public override System.Collections.Generic.IEnumerable<IPhoneCall> PhoneCalls
        {
            get
            {
                // Calls are tracked by the wrapped line, so calls added through the wrapper or the
                // line directly appear in one list.
                return Line.PhoneCalls;
            }
        }

        /// <summary>
        /// Gets the subscription manager of the line.
        /// </summary>
        /// <value>The ISIPSubscriptionManager object of the line.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.Subscription"/>
        /// <seealso cref="Ozeki.VoIP.ISIPSubscriptionManager"/>
        public override ISIPSubscriptionManager Subscription
        {
            get
            {
                return Line.Subscription;
            }

            protected set
            { }
        }
        
        /// <summary>
        /// Gets the instant messaging manager of the line.
        /// </summary>
        /// <value>The IInstantMessageManager object of the line.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.InstantMessaging"/>
        /// <seealso cref="Ozeki.VoIP.IInstantMessageManager"/>
        public override IInstantMessageManager InstantMessaging
        {
            get
            {
                return Line.InstantMessaging;
            }
        }
        
        /// <summary>
        /// Gets or sets the source identifier of the line. The source identifier is the username which is shown to the remote party when making a call if the SIP account has multiple usernames.
        /// </summary>
        /// <value>The ISourceIdentifier object of the line.</value>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.SourceIdentifier"/>
        /// <seealso cref="Ozeki.VoIP.ISourceIdentifier"/>
        public override ISourceIdentifier SourceIdentifier
        {
            get
            {
                return Line.SourceIdentifier;
            }

            // Unlike the read-only forwarding properties, this setter writes through to the
            // wrapped line.
            set
            {
                Line.SourceIdentifier = value;
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="Ozeki.VoIP.PhoneLine"/> object.
        /// </summary>
        public override void Dispose()
        {
            // Handlers are removed before the line is disposed, so the Disposed event raised by
            // the line does not reach this wrapper.
            Line.RegistrationStateChanged -= Line_RegistrationStateChanged;
            Line.LocalEndPointChanged -= Line_LocalEndPointChanged;
            Line.NewRegister -= Line_NewRegister;
            Line.PropertyChanged -= Line_PropertyChanged;
            Line.Disposed -= Line_Disposed;
            // Disposing the wrapper also disposes the wrapped line; the line must not be used
            // after this.
            Line.Dispose();
        }
        public override IUserAgentInstance UAInstance
        {
            get { return Line.UAInstance; }
        }

        public override SIPClientID ClientID
        {
            get
            {
                return Line.ClientID;
            }

            // Empty setter: the client ID is owned by the wrapped line.
            protected set
            { }
        }

        /// <summary>
        /// True if phoneline is available for making or receiving calls.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return Line.IsAvailable;
            }

            // Empty setter: availability is decided by the wrapped line.
            protected set
            { }
        }

        /// <summary>
        /// No registration is needed for making and receiving calls.
        /// </summary>
        /// <value><c>true</c> if this instance is direct ip line; otherwise, <c>false</c>.</value>
        public override bool IsDirectIPLine
        {
            get
            {
                return Line.IsDirectIPLine;
            }
            set
            {
                Line.IsDirectIPLine = value;
            }
        }

        /// <summary>
        /// Gets custom properties defined for the line.
        /// </summary>
        /// <value>
        /// The defined properties collection.
        /// </value>
        public override PropertyCollection CustomProperties
        {
            get
            {
                return Line.CustomProperties;
            }

            // Empty setter: the property collection is the wrapped line's own instance.
            protected set
            { }
        }

        /// <summary>
        /// Adds the phone call.
        /// </summary>
        /// <param name='phoneCall'>
        /// Phone call.
        /// </param>
        public override void AddPhoneCall( AbstractLocalCall phoneCall)
        {
            // Calls are registered on the wrapped line, so it tracks them whichever object they
            // were added through.
            Line.AddPhoneCall(phoneCall);
        }

        /// <summary>
        /// Removes the phone call.
        /// </summary>
        /// <param name='phoneCall'>
        /// Phone call.
        /// </param>
        public override void RemovePhoneCall(AbstractLocalCall phoneCall)
        {
            Line.RemovePhoneCall(phoneCall);
        }

        /// <summary>
        /// Registers the VoIP client to the specified SIP registrar. If called while an existing registration is active, registration is refreshed.
        /// </summary>
        /// <remarks>
        /// If a static line is not registered, and a call is received on it, the VoIP client automatically refreshes the registration on the line.
        /// </remarks>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.Register()"/>
        /// <seealso cref="Ozeki.VoIP.RegistrationStateChangedArgs"/>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.NewRegister"/>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.Unregister()"/>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.AutoRegisterTime"/>
        public override void Register()
        {
            Line.Register();
        }

        /// <summary>
        /// Unregisters the line from the registrar.
        /// </summary>
        /// <remarks>
        /// If a static line is not registered, and a call is received on it, the VoIP client automatically refreshes the registration on the line.
        /// It is strongly advised to do the unregistering first before disposing any <c>Line</c> objects. Since the destruction of the <c>Line</c> object will destruct the connection between the Line and the Provider,
        /// which would result in a timeout while waiting for the registrar to answer the unregisteration.
        /// </remarks>
        /// <seealso cref="Ozeki.VoIP.PhoneLine.Unregister()"/>
        /// <seealso cref="Ozeki.VoIP.RegistrationStateChangedArgs"/>
        ///  <seealso cref="Ozeki.VoIP.PhoneLine.AutoRegisterTime"/>
        public override bool Unregister()
        {
            // The result comes straight from the wrapped line's unregistration.
            return Line.Unregister();
        }

        public override string ExtensionID
        {
            get { return Line.ExtensionID; }
        }

        public override string Type
        {
            get { return Line.Type; }
        }

        /// <summary>
        /// Incoming messages are handed to the wrapped line rather than handled by the wrapper.
        /// </summary>
        public override void OnMessageReceived(Message message)
        {
            Line.OnMessageReceived(message);
        }

        public override string ToString()
        {
            // The wrapper prints as the wrapped line, so logs show the same text for both.
            return Line.ToString();
        }
    }
}
