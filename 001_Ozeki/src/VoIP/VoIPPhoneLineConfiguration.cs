using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// PhoneLineConfiguration contains the configuration for VoIP phone lines.
	/// </summary>
	public class PhoneLineConfiguration : ISIPClientConfiguration, ISIPConfiguration
	{
		/// <summary>
		/// Gets or sets the SIP account used for the phone line.
		/// </summary>
		public SIPAccount SIPAccount { get; set; }

		/// <summary>
		/// Gets or sets the SIP phone (VoIP phone) local IP address. Setting this to null or empty string will
		/// generate the correct IP address automatically based on the senttings SIP phone line network setting values
		/// (SIPAccount and the other network setting fields).
		/// </summary>
		public string LocalAddress { get; set; }

		/// <summary>
		/// Gets or sets the SIP phone (VoIP phone) local port. Setting this to 0 will pick a random unused port
		/// number automatically.
		/// </summary>
		public int LocalPort { get; set; }

		/// <summary>
		/// Gets or sets the SIP phone (VoIP phone) local TCP port which will be used for TCP outbound connections (if
		/// configured).
		/// </summary>
		public int LocalOutgoingTcpPort { get; set; }

		/// <summary>
		/// Gets or sets the SIP phone (VoIP phone) transport type. For unencrypted communication UDP and TCP is
		/// supported, for (D)TLS encrypted communication the SIPS transport type should be used.
		/// </summary>
		public TransportType TransportType { get; set; }

		/// <summary>
		/// Gets or sets the SRTP mode of the SIP phone (VoIP phone).
		/// </summary>
		public SRTPMode SRTPMode { get; set; }

		/// <summary>
		/// Gets or sets the number of seconds for the expiration period after which the SIP phone (VoIP phone) line
		/// should do a new registration.
		/// </summary>
		public int ExpirationTime { get; set; }

		/// <summary>
		/// Gets or sets the number of seconds to minus from the expiration time after which the phone line should make a
		/// regitration request.
		/// </summary>
		public int RegisterBeforeExpires { get; set; }

		/// <summary>
		/// Gets or sets the SIP phone (VoIP phone) line network NAT configuration.
		/// </summary>
		public INatConfiguration NatConfig { get; set; }

		/// <summary>
		/// Gets or sets the keep alive mode of the phone line. Setting this to NONE disables keep alive OPTIONS
		/// requests.
		/// </summary>
		public KeepAliveMode KeepAliveMode { get; set; }

		/// <summary>
		/// Gets or sets the value of the keep alive interval in seconds. Must be a number greater than or equal to zero.
		/// </summary>
		public int KeepAliveInterval { get; set; }

		/// <summary>
		/// Gets or sets the inbound call header mapping strategy for this phone line.
		/// </summary>
		public InboundCallHeaderMapping InboundCallMapping { get; set; }

		/// <summary>
		/// Gets or sets the outbound call header mapping strategy for this phone line.
		/// </summary>
		public IOutboundCallHeaderMapping OutboundCallMapping { get; set; }
		/// <summary>
		/// Routed through a virtual method so subclasses can turn off use of the outbound proxy
		/// address.
		/// </summary>
		bool ISIPConfiguration.UseOutboundProxyAddress
		{
			get { return UseOutboundProxyAddress(); }
		}
		/// <summary>
		/// A phone line always states its identity explicitly.
		/// </summary>
		bool ISIPConfiguration.ExplicitIdentity
		{
			get { return true; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PhoneLineConfiguration"/> class.
		/// </summary>
		protected PhoneLineConfiguration()
        {
			// Field defaults are set first so that SetDefaults below only replaces values that are
			// still invalid; KeepAliveInterval starts at 0 and is raised to 60 there.
			TransportType = PhoneLineConfigurationDefaults.TransportType;
			SRTPMode = PhoneLineConfigurationDefaults.SRTPMode;
			ExpirationTime = PhoneLineConfigurationDefaults.DefaultExpirationTime;
			RegisterBeforeExpires = PhoneLineConfigurationDefaults.RegisterBeforeExpires;
			NatConfig = PhoneLineConfigurationDefaults.NatConfig;
			KeepAliveMode = PhoneLineConfigurationDefaults.KeepAliveMode;
            // Each instance gets its own mapping objects, so changing one line's mappings does not
            // affect another.
            InboundCallMapping = new InboundCallHeaderMapping();
            OutboundCallMapping = new OutboundCallHeaderMapping();
			// Runs last so it sees the values assigned above.
			this.SetDefaults();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PhoneLineConfiguration"/> class.
		/// </summary>
		/// <param name="sipAccount">SIP account to use.</param>
		public PhoneLineConfiguration(SIPAccount sipAccount) : this()
		{
			// The account is stored by reference; configurations built from the same SIPAccount
			// share it.
			this.SIPAccount = sipAccount;
		}

		/// <summary>
		/// Makes a copy of the current configuration object.
		/// </summary>
		/// <returns>A copy of the current configuration.</returns>
		public virtual PhoneLineConfiguration Clone()
		{
			// SIPAccount, NatConfig and OutboundCallMapping are shared with the copy, and only
			// InboundCallMapping is cloned. LocalOutgoingTcpPort is not copied and keeps its
			// default in the clone.
			return new PhoneLineConfiguration(this.SIPAccount)
			{
				LocalAddress = this.LocalAddress,
				LocalPort = this.LocalPort,
				TransportType = this.TransportType,
				SRTPMode = this.SRTPMode,
				ExpirationTime = this.ExpirationTime,
				RegisterBeforeExpires = this.RegisterBeforeExpires,
				NatConfig = this.NatConfig,
				KeepAliveMode = this.KeepAliveMode,
				KeepAliveInterval = this.KeepAliveInterval,
				InboundCallMapping = this.InboundCallMapping.Clone(),
				OutboundCallMapping = this.OutboundCallMapping,
			};
		}

		/// <summary>
		/// Returns a value that indicates whether this configuration requires the use of an outbound proxy address.
		/// </summary>
		/// <returns></returns>
		protected virtual bool UseOutboundProxyAddress()
		{
			// The base configuration always asks for the outbound proxy address.
			return true;
		}
	}

	/// <summary>
	/// Contains sensible default values for <see cref="PhoneLineConfiguration"/>.
	/// </summary>
	public static class PhoneLineConfigurationDefaults
	{
		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.TransportType"/> for reading. The settings value is UDP
		/// which is default for VoIP applications.
		/// </summary>
		public static TransportType TransportType { get { return TransportType.Udp; } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.SRTPMode"/> for reading. The setting value is None which
		/// works well for most applications.
		/// </summary>
		public static SRTPMode SRTPMode { get { return SRTPMode.None; } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.ExpirationTime"/> for reading. The setting value is 3600
		/// seconds (one hour) which works well for most applications.
		/// </summary>
		public static int DefaultExpirationTime { get { return 3600; } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.RegisterBeforeExpires"/> for reading. The setting value is
		/// 30 seconds.
		/// </summary>
		public static int RegisterBeforeExpires { get { return 30; } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.NatConfig"/> for reading. The default value is
		/// <see cref="NatTraversalMethod.None"/>, meaning the SIP phone (VoIP phone) won't try to use any NAT
		/// traversal method. This default value works well in local networks.
		/// </summary>
		public static INatConfiguration NatConfig { get { return new NatConfiguration(NatTraversalMethod.None); } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.KeepAliveMode"/> for reading. The default value is
		/// NONE, meaning no keep alive requests are sent.
		/// </summary>
		public static KeepAliveMode KeepAliveMode { get { return KeepAliveMode.NONE; } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.KeepAliveInterval"/> for reading. The default value is 60 seconds.
		/// </summary>
		public static int KeepAliveInterval { get { return 60; } }

		/// <summary>
		/// Gets the default <see cref="PhoneLineConfiguration.LocalPort"/> for reading. The default value is 0, which
		/// means the SIP phone (VoIP phone) will generate an unused port number automatically.
		/// </summary>
		public static int LocalPort { get { return 0; } }
	}

	/// <summary>
	/// Contains useful methods for <see cref="PhoneLineConfiguration"/>
	/// </summary>
	public static class SIPClientConfigurationEx
    {
		/// <summary>
		/// Sets the config values to its hard coded defaults if necessary
		/// </summary>
		/// <param name="config"></param>
		public static void SetDefaults(this PhoneLineConfiguration config)
		{
			// Zero or negative values fall back to the default of 30 seconds.
			if (config.RegisterBeforeExpires <= 0)
				config.RegisterBeforeExpires = PhoneLineConfigurationDefaults.RegisterBeforeExpires;

			// Zero or negative values fall back to the default of 3600 seconds.
			if (config.ExpirationTime <= 0)
				config.ExpirationTime = PhoneLineConfigurationDefaults.DefaultExpirationTime;

			// A fresh NatConfiguration with no traversal method is created for each configuration.
			if (config.NatConfig == null)
				config.NatConfig = PhoneLineConfigurationDefaults.NatConfig;

            // Any interval of 5 seconds or less, including the unset 0, becomes 60.
            if (config.KeepAliveInterval <= 5)
                config.KeepAliveInterval = PhoneLineConfigurationDefaults.KeepAliveInterval;
		}
	}
}
