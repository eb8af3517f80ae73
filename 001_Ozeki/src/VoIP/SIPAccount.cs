using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Contains information needed to register and activate a VoIP phone line and connect to the VoIP server. To use
	/// a VoIP phone line you need to create a <see cref="SIPAccount"/> object, and pass it to a
	/// <see cref="PhoneLineConfiguration"/> object to create an account that can be used by a
	/// <see cref="SIPClientFactory"/>.
	/// </summary>
	[DataContract(Name = "SIPAccount", Namespace = "Ozeki.VoIP")]
	public class SIPAccount
	{
		/// <summary>
		/// True when the server port was given explicitly, either as a port argument or as a
		/// ":port" suffix on the host. When false, the transport's default port is used instead of
		/// DomainServerPort.
		/// </summary>
		internal bool PortSet { get; private set; }

		/// <summary>
		/// Gets or sets if this phone line registration is required.
		/// Setting this to false will skip the registration and try to make calls without authentication.
		/// </summary>
		[DataMember]
		[OzA_Form("RegistrationRequired", Type = typeof(OzGPC_CheckBox), Label = "",
			LabelPosition = OzA.LabelPosition.Inline,
			After = "Registration required",
			Description = "Please provide the VoIP/SIP user account details. This information is used to register your VoIP phone line into a VoIP service provided by a VoIP PBX or VoIP service provider",
			Popup = "For VoIP providers and PBX systems this should be checked in most cases.")]
		public bool RegistrationRequired { get; set; }

		/// <summary>
		/// Gets or sets the display name which will be shown to callees.
		/// </summary>
		[DataMember]
		[OzA_Form("DisplayName", Type = typeof(OzGPC_TextBox), Label = "Display name", InitParameters = new object[] { "", "", "1327" },
			Popup = "This is the phone number that will be displayed on the phone you call as the caller ID.")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		[DataMember]
		[OzA_Form("UserName", Type = typeof(OzGPC_TextBox), Label = "Username", InitParameters = new object[] { "", "", "1327" },
			Popup = "This is the username used to login to the VoIP PBX or the system of the Voip provier.")]
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the register name, it is used for authentication, SIP digest calculation.
		/// </summary>
		[DataMember]
		[OzA_Form("RegisterName", Type = typeof(OzGPC_TextBox), Label = "Register name", InitParameters = new object[] { "", "", "1327" },
			Popup = "Usually this is the same as the user name, but some VoIP PBX systems require you a different registration name.")]
		public string RegisterName { get; set; }

		/// <summary>
		/// Gets or sets the register password, it is used for authentication, SIP digest calculation.
		/// </summary>
		[DataMember]
		[OzA_Form("RegisterPassword", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", InitParameters = new object[] { "****" },
			Popup = "This is the password used along with the register name to login to register/login to the VoIP PBX or the system of the Voip provier.")]
		public string RegisterPassword { get; set; }

		/// <summary>
		/// Gets or sets the domain server host address, the outbound call and register messages will be sent here.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("DomainServerHost", Type = typeof(OzGPC_TextBox), Label = "Domain", InitParameters = new object[] { "", "", "pbx.company.com" },
			Popup = "Specify the IP address or hostname of the VoIP PBX or the system of the VoIP provider.")]
		public string DomainServerHost { get; set; }

		/// <summary>
		/// Gets or sets the domain server port, the outbound call and register messages will be sent here.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_Port))]
		[OzA_Form("DomainServerPort", Type = typeof(OzGPC_PortEditor), Label = "Port", CSSStyle = "width: 200px;",
			Popup = "Specify the SIP port number the VoIP PBX/VoIP service provider uses. In most cases this is 5060")]
		public int DomainServerPort { get; set; }

		/// <summary>
		/// Gets or sets the outbound proxy, the outbound call and register messages will be sent here.
		/// </summary>
		[DataMember]
		[OzA_Form("OutboundProxy", Type = typeof(OzGPC_TextBox), Label = "Proxy", InitParameters = new object[] { "", "", "leave empty if unsure" },
			Popup = "Usually you should leave this blank. It can be used if you connect throught a VoIP proxy to the VoIP PBX or VoIP service provider")]
		public string OutboundProxy { get; set; }

		/// <summary>
		/// Creates an empty SIP account object.
		/// </summary>
		public SIPAccount()
        {
			// Used when deserializing or filling in a form; the port counts as explicitly set to
			// 5060.
			this.RegistrationRequired = true;
			this.DisplayName = string.Empty;
			this.UserName = string.Empty;
			this.RegisterName = string.Empty;
			this.RegisterPassword = string.Empty;
			this.DomainServerHost = string.Empty;
			this.DomainServerPort = 5060;
			this.OutboundProxy = string.Empty;
			this.PortSet = true;
        }

		/// <summary>
		/// Returns the domain server address in the "host:port" form.
		/// </summary>
		public override string ToString()
		{
			// The port is always included here, even when PortSet is false.
			return DomainServerHost + ":" + DomainServerPort.ToString();
		}

		/// <summary>
		/// Creates a SIP account object from its supplied properties.
		/// </summary>
		/// <param name="registrationRequired">True if this phone line registration is required, false
		/// otherwise.</param>
		/// <param name="displayName">The display name which will be shown to callees.</param>
		/// <param name="userName">The user name.</param>
		/// <param name="registerName">Teh register name.</param>
		/// <param name="registerPassword">The register password.</param>
		/// <param name="domain">The domain.</param>
		/// <param name="outboundProxy">The outbound proxy.</param>
		public SIPAccount(
				bool registrationRequired,
				string displayName,
				string userName,
				string registerName,
				string registerPassword,
				string domain,
				string outboundProxy)
				: this(
					   registrationRequired: registrationRequired,
					   displayName: displayName,
					   userName: userName,
					   registerName: registerName,
					   registerPassword: registerPassword,
					   domainServerHost: domain,
					   domainServerPort: 5060,
					   proxy: outboundProxy,
					   portSet: false)
        {
		}

		/// <summary>
		/// Creates an account with an explicit domain port and no outbound proxy.
		/// </summary>
		public SIPAccount(
				bool registrationRequired,
				string displayName,
				string userName,
				string registerName,
				string registerPassword,
				string domainHost,
				int domainPort)
				: this(
					registrationRequired: registrationRequired,
					displayName: displayName,
					userName: userName,
					registerName: registerName,
					registerPassword: registerPassword,
					domainServerHost: domainHost,
					domainServerPort: domainPort,
					proxy: string.Empty,
					portSet: true)
        {
		}

		/// <summary>
		/// Creates a SIP account object from its supplied properties with the default port (5060) bound to the domain
		/// server host address.
		/// </summary>
		/// <param name="registrationRequired">True if this phone line registration is required, false
		/// otherwise.</param>
		/// <param name="displayName">The display name which will be shown to callees.</param>
		/// <param name="userName">The user name.</param>
		/// <param name="registerName">Teh register name.</param>
		/// <param name="registerPassword">The register password.</param>
		/// <param name="domain">The domain.</param>
		public SIPAccount(
				bool registrationRequired,
				string displayName,
				string userName,
				string registerName,
				string registerPassword,
				string domain)
				: this(
					   registrationRequired: registrationRequired,
					   displayName: displayName,
					   userName: userName,
					   registerName: registerName,
					   registerPassword: registerPassword,
					   domainServerHost: domain,
					   domainServerPort: 5060,
					   proxy: string.Empty,
					   portSet: false)
        {
		}

		/// <summary>
		/// Creates a SIP account object from its supplied properties.
		/// </summary>
		/// <param name="registrationRequired">True if this phone line registration is required, false
		/// otherwise.</param>
		/// <param name="displayName">The display name which will be shown to callees.</param>
		/// <param name="userName">The user name.</param>
		/// <param name="registerName">Teh register name.</param>
		/// <param name="registerPassword">The register password.</param>
		/// <param name="domainServerHost">The domain server host.</param>
		/// <param name="domainServerPort">The domain server port.</param>
		/// <param name="proxy">The outbound proxy.</param>
		public SIPAccount(
				bool registrationRequired,
				string displayName,
				string userName,
				string registerName,
				string registerPassword,
				string domainServerHost,
				int domainServerPort,
				string proxy)
				: this(
					   registrationRequired: registrationRequired,
					   displayName: displayName,
					   userName: userName,
					   registerName: registerName,
					   registerPassword: registerPassword,
					   domainServerHost: domainServerHost,
					   domainServerPort: domainServerPort,
					   proxy: proxy,
					   portSet: true)
        {
		}

		/// <summary>
		/// Creates a SIP account object from its supplied properties.
		/// </summary>
		/// <param name="registrationRequired">True if this phone line registration is required, false
		/// otherwise.</param>
		/// <param name="displayName">The display name which will be shown to callees.</param>
		/// <param name="userName">The user name.</param>
		/// <param name="registerName">Teh register name.</param>
		/// <param name="registerPassword">The register password.</param>
		/// <param name="domainServerHost">The domain server host.</param>
		/// <param name="domainServerPort">The domain server port.</param>
		/// <param name="proxy">The outbound proxy.</param>
		/// <param name="portSet"></param>
		private SIPAccount(
				bool registrationRequired,
				string displayName,
				string userName,
				string registerName,
				string registerPassword,
				string domainServerHost,
				int domainServerPort,
				string proxy,
                bool portSet)
        {
            // Credentials are stored before the host is validated, but an invalid host or port
            // still throws out of the constructor.
            this.RegistrationRequired = registrationRequired;
            this.DisplayName = displayName;
            this.UserName = userName;
            this.RegisterName = registerName;
            this.RegisterPassword = registerPassword;
			this.PortSet = portSet;

			// A null or empty host throws error 10003.
			if (string.IsNullOrEmpty(domainServerHost))
				throw new VoIPException(10003, "Invalid domainServerHost value.");

			// A ":port" suffix on the host overrides domainServerPort and marks the port as set.
			// For example, "sip.example.org:5080" with 5060 gives host "sip.example.org" and port
			// 5080.
			var ipport = IPHelper.SplitAddress(domainServerHost, 0);
			DomainServerHost = ipport.Item1;

			int server_port = domainServerPort;
			if (ipport.Item2 != 0)
            {
				server_port = ipport.Item2;
				PortSet = true;
            }

			// Only ports from 0 to 65535 are accepted; anything else throws error 10004.
			if (server_port < 0 || server_port > 65535)
				throw new VoIPException(10004, "The value of the domainServerPort has to be between 0 and 65535.");

			DomainServerPort = server_port;

			// A non-empty proxy must match either the hostname pattern or the dotted IPv4 pattern,
			// otherwise error 10019 is thrown.
			if (!string.IsNullOrEmpty(proxy) && !ValidHostnameRegex.IsMatch(proxy) && !ValidIpAddressRegex.IsMatch(proxy))
				throw new VoIPException(10019, "Invalid outbound proxy value.");

			OutboundProxy = proxy;
        }

		/// <summary>
		/// OutboundProxy and PortSet are not part of equality. A null DisplayName or other compared
		/// string makes this throw.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;

			if (obj == null)
				return false;

			SIPAccount other = obj as SIPAccount;
			if (other == null)
				return false;

			return this.DisplayName.Equals(other.DisplayName) &&
				this.DomainServerHost.Equals(other.DomainServerHost) &&
				this.DomainServerPort.Equals(other.DomainServerPort) &&
				this.RegisterName.Equals(other.RegisterName) &&
				this.RegisterPassword.Equals(other.RegisterPassword) &&
				this.RegistrationRequired.Equals(other.RegistrationRequired) &&
				this.UserName.Equals(other.UserName);
		}

		/// <summary>
		/// Hashes the same fields that Equals compares, so equal accounts give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return this.DisplayName.GetHashCode() + 
				this.DomainServerHost.GetHashCode() + 
				this.DomainServerPort.GetHashCode() + 
				this.RegisterName.GetHashCode() + 
				this.RegisterPassword.GetHashCode() + 
				this.RegistrationRequired.GetHashCode() + 
				this.UserName.GetHashCode();
		}

		/// <summary>
		/// Accepts exactly four decimal octets from 0 to 255 with no leading zeros.
		/// </summary>
		internal static System.Text.RegularExpressions.Regex ValidIpAddressRegex = new System.Text.RegularExpressions.Regex(
			@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");

		/// <summary>
		/// Needs at least one dot. It allows an optional port and slash, and is anchored only at
		/// the start.
		/// </summary>
		internal static System.Text.RegularExpressions.Regex ValidHostnameRegex = new System.Text.RegularExpressions.Regex(
			@"^([a-zA-Z0-9_-]*(?:\.[a-zA-Z0-9_-]*)+):?([0-9]+)?/?");
	}
}
