using Ozeki.Network;
using System;
using System.Linq;

namespace Ozeki.VoIP
{
	/// <summary>
	/// The combined set of the user identification.
	/// Typically used in authentication and user identification/Identity security.
	/// By this combined identification we can determine if the User on 
	/// a specified Transport (IP:Port) has the right to use a specified identity (SIP URI) even
	/// before the INVITE or REGISTER has been send from an local or a remote host.
	/// It combines the transport, the identity URI and the authentication name instead of using
	/// just the identity URI as a key.
	/// </summary>
	public class SIPClientID
	{
		/// <summary>
		/// The TransportInfo part of the ID.
		/// Sets the IP:Port information of the IDs owner (this should be the
		/// transport IP:Port originated and the source on which has been received on).
		/// </summary>
		public TransportInfo TransportInfo { get; private set; }

		/// <summary>
		/// The CLID part of the ID.
		/// Sets the CLID of the ID owner (SIP URI with Host:Port).
		/// </summary>
		public SIPAddress Identity { get; private set; }
		
		/// <summary>
		/// The authname part of the ID.
		/// Sets the authentification name (authname) of the ID owner.
		/// </summary>
		public string AuthName { get; private set; }


		/// <summary>
		/// Creates a ClientID from the specified transport and identity.
		/// </summary>
		/// <param name="transportInfo">The TransportInfo.</param>
		/// <param name="identity">The CLID.</param>
		/// <param name="authname">The AuthName.</param>
		public SIPClientID(TransportInfo transportInfo, SIPAddress identity, string authname = null)
		{
			// Nothing is validated; Equals and GetHashCode later assume TransportInfo and Identity
			// are non-null.
			TransportInfo = transportInfo;
			Identity = identity;
			AuthName = authname;
		}

		/// <summary>
		/// Creates a Client from the request info.
		/// This constructor should be used on the client (UAC) side.
		/// It uses the host-port of the requestURI.
		/// </summary>
		/// <param name="request">The request received</param>
		/// <returns></returns>
		public static SIPClientID FromRequestUAC(Request request)
		{
			// On the client side, the identity comes from the request URI.
			var remoteID = request.RequestLine.Uri.ToSIPAddress();
            return new SIPClientID(request.TransportInfo, remoteID, null);
        }

        /// <summary>
        /// Creates a Client from the request info.
        /// This constructor should be used on the Registrar Server (UAS) side which saves the registration data for client.
        /// Note: it uses the From for all requests except REGISTER, for which the To is used.
        /// </summary>
        /// <param name="req">The request received</param>
        /// <param name="withAuthName">Flags if the authname should be look up from the Authorization header's username part</param>
        /// <returns></returns>
        public static SIPClientID FromRequestUAS(Request req, bool withAuthName = true)
		{
			var clid = req.From.ToSIPAddress();
			// A REGISTER is keyed by its To address, because that is the identity being
			// registered.
			if (req.CSeq.Method.Type == MethodType.Register)
				clid = req.To.ToSIPAddress();

			string authName = null;
			if (withAuthName)
			{
				authName = req.GetUserNameFromAuthHeader();
			}

			return new SIPClientID(req.TransportInfo, clid, authName);
		}

		/// <summary>
		/// Identities are compared with ContactCompare, not reference or plain equality. A null
		/// AuthName matches only another null AuthName.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as SIPClientID;
			if (other == null)
				return false;

			if (!TransportInfo.Equals(other.TransportInfo))
				return false;

			if (!Identity.ContactCompare(other.Identity))
				return false;

			if (AuthName != other.AuthName)
				return false;

			return true;
		}

		/// <summary>
		/// A null AuthName adds 0 to the sum.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode2 = 0;
			if (AuthName != null)
			{
				hashCode2 = AuthName.GetHashCode();
			}

			// Identity is left out, as Equals compares it with ContactCompare.
			return TransportInfo.GetHashCode() + hashCode2;
		}
	}
}
