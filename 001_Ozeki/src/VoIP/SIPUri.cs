using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Parsed parts of a SIP URI. All properties are read-only and none is assigned here.
	/// </summary>
	internal class SIPUri
	{
		/// <summary>
		/// Gets a value indicating whether this Ozeki.VoIP.SIPUri is secure.
		/// </summary>
		/// <value>
		/// <c>true</c> if secure; otherwise, <c>false</c>.
		/// </value>
		public bool Secure
		{
			// True for a secure URI; the name indicates the sips scheme.
			get;
			private set;
		}

		/// <summary>
		/// Gets the SIP user name in this URI.
		/// </summary>
		/// <value>The username.</value>
		public string Username
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the password in this URI.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the host in this URI.
		/// </summary>
		/// <value>The host.</value>
		public string Host
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the port in this URI.
		/// </summary>
		/// <value>The port.</value>
		public int Port
		{
			// An int; nothing here shows what value stands for a URI without a port.
			get;
			private set;
		}

		/// <summary>
		/// Gets the URI parameters set in this URI.
		/// </summary>
		/// <value>The uri parameters.</value>
		public IEnumerable<UriParameter> UriParameters
		{
			// Kept in the order given; nothing here removes duplicates.
			get;
			private set;
		}

		/// <summary>
		/// Gets the headers set in this URI.
		/// </summary>
		/// <value>The headers.</value>
		public IEnumerable<OzTuple<string, string>> Headers
		{
			get;
			private set;
		}
	}
}
