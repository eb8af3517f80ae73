/*
 * Holds the framework's settings as properties and raises PropertyChanged whenever a setter stores
 * a new value, so observers can react to configuration edits. Some setters also push their value
 * into services taken from the dependency container: the user agent name goes to the message
 * factory, and certificates go to the transport factory manager. The codec list and the enable and
 * disable calls are not stored here; they are forwarded to the codec factory manager resolved in
 * the constructor. The constructor assigns the defaults, mostly through the same setters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Read-only pair, after construction, of a local address and the X509 certificate for it. The
    /// Certificates setter of Configurator turns each instance into a key/value pair keyed by
    /// LocalAddress for the transport factory manager.
    /// </summary>
    public class CertificateInfo
    {
        public CertificateInfo(string localAddress, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            LocalAddress = localAddress;
            Certificate = certificate;
        }

        public string LocalAddress { get; private set; }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; private set; }

    }

    /// <summary>
    /// Exposes configuration properties that affect the behavior of the framework.
    /// </summary>
    public class Configurator : IConfigurator, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept for the lifetime of the configurator because Server_UserAgentName resolves the
        /// message factory from it on every set.
        /// </summary>
        private readonly DependencyContainer _container;
        private string userAgentName;
        private ICodecFactoryManager _codecFactory;
        /// <summary>
        /// Backing field of SessionTimerInterval. The constructor writes it directly, which skips
        /// the lower-bound check and the change notification.
        /// </summary>
        private int callProbeInterval;


        private IEnumerable<Endpoint> _listenedEndpoints;
        private VideoQuality _videoEncoderQuality;
        private int _registrationDefaultExpireTime;
        private NatConfiguration _natConfiguration;
        private int _natQueryInterval;
        private string _sdpSessionName;
        private string _authenticationUnauthWarningMessage;
        private string _authenticationRealm;
        private int _authenticationNonceExpirationTime;
        private bool _instantMessagingForwardsPlaintextOnly;
        private TransportFactoryManager _transportFactoryManager;
        /// <summary>
        /// Stays null until Certificates is assigned, because the constructor sets no default.
        /// </summary>
        private List<CertificateInfo> _certificates;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resolves the codec factory and the transport factory manager first, because the
        /// Certificates setter and the codec methods call into them. Most defaults below go through
        /// the property setters, so OnPropertyChanged runs for each, but no handler can be attached
        /// yet at this point.
        /// </summary>
        public Configurator(DependencyContainer container)
        {
            this._container = container;
            this._codecFactory = this._container.Resolve<ICodecFactoryManager>();
            this._transportFactoryManager = this._container.Resolve<TransportFactoryManager>();

            InstantMessaging_ForwardsPlaintextOnly = true;
            Authentication_NonceExpirationTime = 10;
            Authentication_Realm = DefaultRealm;
            Authentication_UnauthWarningMessage = "Bad username or password";
            // 3600 is the expiry SIPExtensionIdentifier gives a new extension for a non-REGISTER
            // request, and the starting value GetExpires uses when asked for a default.
            Registration_DefaultExpireTime = 3600;
            SDP_SessionName = "Ozeki Call";
            callProbeInterval = 60;
            NatConfiguration = new NatConfiguration();
            // 20 * 60 = 1200, assigned to the field, so the positive-value check in
            // NatQueryInterval is not involved.
            _natQueryInterval = 20 * 60;
            // Starts as an empty list rather than null, so readers can enumerate ListenedEndpoints
            // without a null check.
            ListenedEndpoints = new List<Endpoint>();

            VideoEncoderQuality = VideoQuality.Balance;
            SRTPMode = Common.SRTPMode.None;
        }

        public IEnumerable<Endpoint> ListenedEndpoints
        {
            get { return _listenedEndpoints; }
            set { _listenedEndpoints = value; OnPropertyChanged("ListenedEndpoints"); }
        }

        public string Server_UserAgentName
        {
            get { return userAgentName; }
            set
            {
                // The message factory is resolved on each assignment and updated before the local
                // copy is stored. If that call throws, userAgentName keeps its old value and no
                // event fires.
                _container.Resolve<MessageFactory>().SetUserAgentName(value);
                this.userAgentName = value;
                OnPropertyChanged("Server_UserAgentName");
            }
        }

        public bool InstantMessaging_ForwardsPlaintextOnly
        {
            get { return _instantMessagingForwardsPlaintextOnly; }
            set
            {
                _instantMessagingForwardsPlaintextOnly = value;
                OnPropertyChanged("InstantMessaging_ForwardsPlaintextOnly");
            }
        }

        public int Authentication_NonceExpirationTime
        {
            get { return _authenticationNonceExpirationTime; }
            set
            {
                _authenticationNonceExpirationTime = value;
                OnPropertyChanged("Authentication_NonceExpirationTime");
            }
        }

        public string Authentication_Realm
        {
            get { return _authenticationRealm; }
            set
            {
                _authenticationRealm = value;
                OnPropertyChanged("Authentication_Realm");
            }
        }

        public string Authentication_UnauthWarningMessage
        {
            get { return _authenticationUnauthWarningMessage; }
            set
            {
                _authenticationUnauthWarningMessage = value;
                OnPropertyChanged("Authentication_UnauthWarningMessage");
            }
        }
        
        public string SDP_SessionName
        {
            get { return this._sdpSessionName; }
            set
            {
                this._sdpSessionName = value;
                OnPropertyChanged("SDP_SessionName");
            }
        }

        /// <summary>
        /// Use this property to set the NAT configration.
        /// </summary>
        /// 
        /// <seealso cref="Ozeki.Network.NatConfiguration"/>
        public NatConfiguration NatConfiguration
        {
            get { return _natConfiguration; }
            set
            {
                _natConfiguration = value;
                OnPropertyChanged("NatConfiguration");
            }
        }

        public int NatQueryInterval
        {
            get { return _natQueryInterval; }
            set
            {
                // Zero or negative values are ignored: the old interval stays and no
                // PropertyChanged is raised. For example, setting -5 leaves 1200 in place.
                if (value <= 0) return;

                _natQueryInterval = value;
                OnPropertyChanged("NatQueryInterval");
            }
        }

        public List<CertificateInfo> Certificates
        {
            get { return _certificates; }
            set
            {
                _certificates = value;

                // Only a non-null list is forwarded. Assigning null clears the local field but
                // leaves whatever certificates the transport factory manager already has. Each
                // CertificateInfo becomes a KeyValuePair of LocalAddress and Certificate.
                if(value != null)
                _transportFactoryManager.Certificates 
                    = value.Select(item 
                        => new KeyValuePair<string, System.Security.Cryptography.X509Certificates.X509Certificate2>(item.LocalAddress,item.Certificate));
                OnPropertyChanged("Certificates");
            }
        }
        
        public int Registration_DefaultExpireTime
        {
            get { return _registrationDefaultExpireTime; }
            set
            {
                _registrationDefaultExpireTime = value;
                OnPropertyChanged("Registration_DefaultExpireTime");
            }
        }

        public int SessionTimerInterval
        {
            get { return this.callProbeInterval; }
            set
            {
                // Values below 5 throw VoIPException with code 10020 before anything changes. For
                // example, 4 is rejected, while 5 and 60 are stored.
                if (value < 5)
                {
                    throw new VoIPException(10020,"Interval must be greater than 5 seconds.");
                }
                this.callProbeInterval = value;
                OnPropertyChanged("SessionTimerInterval");
            }
        }
        
        /// <summary>
        /// Not cached: each read asks the codec factory manager, so it reflects EnableCodec and
        /// DisableCodec calls made since.
        /// </summary>
        public IEnumerable<CodecInfo> Codecs
        {
            get { return _codecFactory.GetCodecs(); }
        }

        /// <summary>
        /// Gets or sets media encryption mode.
        /// </summary>
        public SRTPMode SRTPMode { get; set; }

        /// <summary>
        /// Forwards the payload number to the codec factory manager. Nothing is stored here and no
        /// PropertyChanged is raised.
        /// </summary>
        public void EnableCodec(int payload)
        {
            _codecFactory.EnableCodec(payload);
        }

        /// <summary>
        /// Counterpart of EnableCodec, also forwarded to the codec factory manager without a change
        /// notification.
        /// </summary>
        public void DisableCodec(int payload)
        {
            _codecFactory.DisableCodec(payload);
        }

        /// <summary>
        /// Realm the constructor assigns to Authentication_Realm as its initial value.
        /// </summary>
        public const string DefaultRealm = "OzekiPBX";

        public VideoQuality VideoEncoderQuality
        {
            get { return _videoEncoderQuality; }
            set
            {
                _videoEncoderQuality = value;
                OnPropertyChanged("VideoEncoderQuality");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached.
        /// Derived classes can override it to act around each notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
