using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Base class which provides basic properties and methods that are needed by phone lines
    /// </summary>
    /// <seealso cref="PhoneLine"/>
    public abstract class AbstractPhoneLine : IPhoneLine, ISIPClient, ISIPClientConfigurable, IExtensionBase, INotifyPropertyChanged
    {
        #region [Properties & fields]

        /// <summary>
        /// The calls currently kept by this line; each subclass chooses the storage.
        /// </summary>
        public abstract IEnumerable<IPhoneCall> PhoneCalls { get; }
        /// <summary>
        /// Indicates if the line won't accept any new phone calls
        /// </summary>
        public virtual bool DoNotDisturb { get; set; }

        /// <summary>
        /// Indicates if the line will accept all calls without user confirmation
        /// </summary>
        public virtual bool AutoAnswer { get; set; }

        /// <summary>
        /// Gets or sets the sip account.
        /// </summary>
        public virtual SIPAccount SIPAccount { get; protected set; }

        /// <summary>
        /// Returns the ID of the phone line, which is also the ID of the the UAInstance of this phone line.
        /// </summary>
        public virtual string ID { get; private set; }

        /// <summary>
        /// Gets the client ID.
        /// </summary>
        public virtual SIPClientID ClientID { get; protected set; }

        /// <summary>
        /// Gets the Config of the phone line.
        /// </summary>
        public virtual ISIPClientConfiguration Config { get; private set; }

        /// <summary>
        /// Gets the registration info.
        /// </summary>
        public virtual RegInfo RegistrationInfo { get; protected set ; }

        /// <summary>
        /// Gets the phone line state.
        /// </summary>
        public virtual RegState RegState { get; private set; }

        /// <summary>
        /// Gets the transport information.
        /// </summary>
        /// <value></value>
        /// <returns>The <see cref="TransportInfo"/> class.</returns>
        public virtual TransportInfo TransportInfo { get; protected set; }
        /// <summary>
        /// A source identifier object used to identify incoming requests.
        /// </summary>
        public virtual ISourceIdentifier SourceIdentifier { get; set; }

        /// <summary>
        /// A PropertyCollection for storing custom data.
        /// </summary>
        public virtual PropertyCollection CustomProperties { get; protected set; }

        /// <summary>
        /// Indicates if the phone line is in direct IP mode.
        /// </summary>
        public virtual bool IsDirectIPLine { get; set; }

        /// <summary>
        /// Gets the logger of the phone line.
        /// </summary>
        public virtual ILog Logger { get; protected set; }

        #endregion


        #region [Events]

        /// <summary>
        /// Occurs when phone line state is changed.
        /// </summary>
        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        /// <summary>
        /// Raised before RegistrationStateChanged for a successful registration, so internal
        /// listeners act ahead of public ones.
        /// </summary>
        internal event EventHandler RegistrationSucceeded;

        /// <summary>
        /// Occurs when the local endpoint is changed.
        /// </summary>
        public event EventHandler<VoIPEventArgs<IPEndPoint>> LocalEndPointChanged;

        /// <summary>
        /// Occurs when the phone line is disposed.
        /// </summary>
        /// <remarks>
        /// When the <see cref="Dispose"/> method is called on an IPhoneLine object to free up its 
        /// resources, its <tt>Disposed</tt> event is raised.
        /// </remarks>
        public event EventHandler Disposed;

        /// <summary>
        /// Occurs when new register occurs.
        /// </summary>
        public event EventHandler NewRegister;
        #endregion

        #region [On event methods]
        /// <summary>
        /// Raises the <see cref="RegistrationStateChanged"/> event.
        /// </summary>
        protected virtual void OnRegistrationStateChanged(RegistrationStateChangedArgs args)
        {
            // The handler is copied to a local so an unsubscribe on another thread between the
            // null check and the call cannot cause a null reference.
            EventHandler<RegistrationStateChangedArgs> eh = RegistrationStateChanged;
            if (eh != null)
                eh(this, args);

        }

        /// <summary>
        /// Internal counterpart of RegistrationStateChanged, raised only for a successful
        /// registration.
        /// </summary>
        protected virtual void OnRegistrationSucceeded()
        {
            EventHandler eh = RegistrationSucceeded;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="NewRegister"/> event.
        /// </summary>
        protected virtual void OnNewRegister()
        {
            EventHandler eh = NewRegister;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="LocalEndPointChanged"/> event.
        /// </summary>
        protected virtual void OnLocalEndPointChanged(IPEndPoint endPoint)
        {
            EventHandler<VoIPEventArgs<IPEndPoint>> eh = LocalEndPointChanged;
            if (eh != null)
                eh(this, new VoIPEventArgs<IPEndPoint>(endPoint));
        }

        /// <summary>
        /// Raises the <see cref="Disposed"/> event.
        /// </summary>
        protected void OnDisposed()
        {
            EventHandler eh = Disposed;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        #endregion

        #region Naming

        /// <summary>
        /// Gets the extension id.
        /// </summary>
        public virtual string ExtensionID { get; protected set; }

        /// <summary>
        /// Gets the extension type.
        /// </summary>
        public virtual string Type { get; protected set; }

        #endregion

        #region [OnPropertyChanged]

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; subclasses pass the public property name, which may differ from
        /// the name of the underlying source.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractPhoneLine"/> class.
        /// </summary>
        protected AbstractPhoneLine()
        {

        }

        #region [Methods of PhoneLine]

        /// <summary>
        /// Adds a call to this line's set; subclasses define how duplicates are handled.
        /// </summary>
        public abstract void AddPhoneCall(AbstractLocalCall phoneCall);
        /// <summary>
        /// Removes a call; removing a call that is not in the set is up to the subclass.
        /// </summary>
        public abstract void RemovePhoneCall(AbstractLocalCall phoneCall);
        /// <summary>
        /// Registers the line to its sip account.
        /// </summary>
        public abstract void Register();

        /// <summary>
        /// Unregister the line from its sip account.
        /// </summary>
        public abstract bool Unregister();

        /// <summary>
        /// Disposes the phone line.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Occurs when message is received by the phone line.
        /// </summary>
        public abstract void OnMessageReceived(Message message);

        /// <summary>
        /// Gets the UAInstance of phone line.
        /// </summary>
        public abstract IUserAgentInstance UAInstance { get; }

        /// <summary>
        /// Gets the instant messenger instance of phone line.
        /// </summary>
        public virtual IInstantMessageManager InstantMessaging { get; private set; }

        /// <summary>
        /// Gets an ISIPSubscriptionManager object used to create Ozeki.Voip.Subscriptions which allow the user to receive notifications on certain events.
        /// </summary>
        public virtual ISIPSubscriptionManager Subscription { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the  software phonline is available.
        /// </summary>
        public abstract bool IsAvailable { get; protected set; }

        #endregion
    }
}
