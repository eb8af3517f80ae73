using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// SIP protocol version, printed as "SIP/major.minor".
	/// </summary>
	internal class SIPVersion : ISIPMessagePart
	{
		/// <summary>
		/// One shared 2.0 instance. Instances are immutable, so sharing is harmless.
		/// </summary>
		private static readonly SIPVersion Single = new SIPVersion(2, 0);

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		public int Version
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the sub version.
		/// </summary>
		/// <value>The sub version.</value>
		public int SubVersion
		{
			get;
			private set;
		}

		public SIPVersion(int v, int sv)
		{
			Version = v;
			SubVersion = sv;
		}

		public string SIPStringPart()
		{
			// For example (2, 0) gives "SIP/2.0".
			return "SIP/" + Version.ToString() + "." + SubVersion.ToString();
		}

		/// <summary>
		/// Always returns the same shared 2.0 instance, never a new one.
		/// </summary>
		public static SIPVersion Singleton()
		{
			return SIPVersion.Single;
		}
	}
}
