using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Class that provides settings to be applied within the PBX
    /// </summary>
    public class Configurator : IConfigurator, INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Container which handles interdependencies between objects
        /// </summary>
        readonly DependencyContainer _container;
        /// <summary>
        /// Realm assigned in the constructor and used until Authentication_Realm is changed.
        /// </summary>
        public const string DefaultRealm = "OzekiPBX";
        ICodecFactoryManager _codecFactory;
        string userAgentName;
        int callProbeInterval;
        IEnumerable<Endpoint> _listenedEndpoints;
        VideoQuality _videoEncoderQuality;
        int _registrationDefaultExpireTime;
        NatConfiguration _natConfiguration;
        int _natQueryInterval;
        string _sdpSessionName;

        string _authenticationUnauthWarningMessage;
        string _authenticationRealm;
        int _authenticationNonceExpirationTime;
        bool _instantMessagingForwardsPlaintextOnly;
        TransportFactoryManager _transportFactoryManager;

        List<CertificateInfo> _certificates;
        MediaInactivityTimeoutConfig _mediaInactivityTimeoutConfig;
        #endregion

        #region Public properties

        /// <summary>
        /// Only replacing the whole sequence raises a notification. Changing items inside the
        /// current sequence does not.
        /// </summary>
        public IEnumerable<Endpoint> ListenedEndpoints {
            get { return _listenedEndpoints; }
            set { 
                _listenedEndpoints = value;
                this.OnPropertyChanged("ListenedEndpoints");
            }
        }

        /// <summary>
        /// User agent name used by the server in the outgoing messages
        /// </summary>
        public string Server_UserAgentName
        {
            get { return userAgentName; }
            set
            {
                // The message factory is updated before the field. If resolving or setting throws,
                // the stored name stays unchanged and no notification is raised.
                _container.Resolve<MessageFactory>().SetUserAgentName(value);
                userAgentName = value;
                this.OnPropertyChanged("Server_UserAgentName");
            }
        }

        /// <summary>
        /// Forward instant messages that are received in plaintext only
        /// </summary>
        public bool InstantMessaging_ForwardsPlaintextOnly
        {
            get { return _instantMessagingForwardsPlaintextOnly; }
            set
            {
                _instantMessagingForwardsPlaintextOnly = value;
                this.OnPropertyChanged("InstantMessaging_ForwardsPlaintextOnly");
            }
        }

        /// <summary>
        /// Gets or sets the value in seconds for which the received nonce is valid besides the actual received value
        /// </summary>
        public int Authentication_NonceExpirationTime
        {
            get { return _authenticationNonceExpirationTime; }
            set
            {
                // Not range-checked; zero or negative values are stored as given.
                _authenticationNonceExpirationTime = value;
                OnPropertyChanged("Authentication_NonceExpirationTime");
            }
        }

        /// <summary>
        /// Gets or sets the authentication realm of the PBX
        /// </summary>
        public string Authentication_Realm
        {
            get { return _authenticationRealm; }
            set
            {
                _authenticationRealm = value;
                OnPropertyChanged("Authentication_Realm");
            }
        }

        /// <summary>
        /// Gets or sets the warning message string
        /// </summary>
        /// <remarks>
        /// Can be used to send a warning message, when the received username and password is unauthorized
        /// </remarks>
        public string Authentication_UnauthWarningMessage
        {
            get { return _authenticationUnauthWarningMessage; }
            set
            {
                _authenticationUnauthWarningMessage = value;
                OnPropertyChanged("Authentication_UnauthWarningMessage");
            }
        }
        /// <summary>
        /// Gets or sets the name of the SDP session
        /// </summary>
        public string SDP_SessionName
        {
            get { return _sdpSessionName; }
            set
            {
                _sdpSessionName = value;
                OnPropertyChanged("SDP_SessionName");
            }
        }


        /// <summary>
        /// Gets or sets the NAT configuration
        /// </summary>
        public NatConfiguration NatConfiguration
        {
            get { return _natConfiguration; }
            set
            {
                _natConfiguration = value;
                OnPropertyChanged("NatConfiguration");
            }
        }

        /// <summary>
        /// Gets or sets the interval length of sending STUN requests to the configured STUN server
        /// </summary>
        /// <remarks>
        /// The value has to be greater than zero.
        /// The default value is 1200 seconds.
        /// </remarks>
        public int NatQueryInterval 
        {
            get { return _natQueryInterval; }
            set {
                // Zero or negative values are ignored silently. The previous interval stays and no
                // notification is raised.
                if (value <= 0)
                    return;
                _natQueryInterval = value;
                OnPropertyChanged("NatQueryInterval");
            }
        }

        public List<CertificateInfo> Certificates
        {
            get { return _certificates; }
            set
            {
                // Stored even when null, but the transport factory only gets a new sequence for
                // non-null values. Setting null leaves the factory with the previous certificates.
                // The Select is deferred, so each enumeration reads this list as it is at that
                // time.
                _certificates = value;
                if (value != null)
                    _transportFactoryManager.Certificates = value
                        .Select(item => new KeyValuePair<string, X509Certificate2>(item.LocalAddress, item.Certificate));
                OnPropertyChanged("Certificates");
            }
        }

        /// <summary>
        /// Gets or sets the default expiration time of registration
        /// </summary>
        public int Registration_DefaultExpireTime
        {
            get { return _registrationDefaultExpireTime; }
            set
            {
                // Not range-checked; any integer is stored as given.
                _registrationDefaultExpireTime = value;
                OnPropertyChanged("Registration_DefaultExpireTime");
            }
        }

        /// <summary>
        /// The interval in seconds with which the PBX sends Re-INVITE requests, to indicate its availability to the other party
        /// </summary>
        /// <remarks>
        /// The value must be at least 5
        /// </remarks>
        public int SessionTimerInterval
        {
            get { return callProbeInterval; }
            set
            {
                // Values below 5 throw and leave the previous interval in place. 5 itself is
                // accepted.
                if (value < 5)
                    throw new VoIPException(10020, "Interval must be greater than 5 seconds.", null);
                callProbeInterval = value;
                OnPropertyChanged("SessionTimerInterval");
            }
        }

        /// <summary>
        /// Gets or sets the action that should be taken if media activity is not detected
        /// </summary>
        public MediaInactivityTimeoutConfig MediaInactivityTimeoutConfig
        {
            get { return _mediaInactivityTimeoutConfig; }
            set { 
                _mediaInactivityTimeoutConfig = value;
                this.OnPropertyChanged("MediaInactivityTimeoutConfig");
            }
        }

        /// <summary>
        /// Read from the codec factory on every access; no copy is kept here.
        /// </summary>
        public IEnumerable<CodecInfo> Codecs
        {
            get { return _codecFactory.GetCodecs(); }
        }

        /// <summary>
        /// Gets or sets whether SRTP should be enabled
        /// </summary>
        public SRTPMode SRTPMode { get; set; }

        /// <summary>
        /// Enables codec by payload number
        /// </summary>
        /// <param name="payload">Payload number to enable</param>
        public void EnableCodec(int payload)
        {
            // Delegates to the codec factory. Neither this nor DisableCodec raises
            // PropertyChanged.
            _codecFactory.EnableCodec(payload);
        }

        /// <summary>
        /// Disables codec by payload number
        /// </summary>
        /// <param name="payload">Payload number to disable</param>
        public void DisableCodec(int payload)
        {
            _codecFactory.DisableCodec(payload);
        }

        public VideoQuality VideoEncoderQuality {
            get { return _videoEncoderQuality; }
            set {
                _videoEncoderQuality = value;
                OnPropertyChanged("VideoEncoderQuality");
            }
        }
        #endregion


        #region Constructor + Initializer

        /// <summary>
        /// Both factories are resolved first, because the Certificates and Server_UserAgentName
        /// setters depend on them. No user agent name is set here, so Server_UserAgentName reads
        /// null until it is assigned.
        /// </summary>
        public Configurator(DependencyContainer container)
        {
            _container = container;
            _codecFactory = _container.Resolve<ICodecFactoryManager>();
            _transportFactoryManager = _container.Resolve<TransportFactoryManager>();
            // These setters raise PropertyChanged, but nothing can have subscribed yet during
            // construction. Defaults: nonce 10 s, registration expiry 3600 s.
            InstantMessaging_ForwardsPlaintextOnly = true;
            Authentication_NonceExpirationTime = 10;
            Authentication_Realm = DefaultRealm;
            Authentication_UnauthWarningMessage = "Bad username or password";
            Registration_DefaultExpireTime = 3600;
            SDP_SessionName = "Ozeki Call";
            // Set on the field, bypassing the setter's minimum-of-5 check and the notification.
            // The same applies to the 1200 s NAT query interval below.
            callProbeInterval = 60;
            NatConfiguration = new NatConfiguration();
            _natQueryInterval = 1200;
            ListenedEndpoints = new List<Endpoint>();

            VideoEncoderQuality = VideoQuality.Auto;
            SRTPMode = SRTPMode.None;
            // Set on the field, so no notification is raised here.
            _mediaInactivityTimeoutConfig = new MediaInactivityTimeoutConfig();
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means a handler that unsubscribes concurrently cannot turn the
            // delegate null between the check and the call.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged
    }
}
