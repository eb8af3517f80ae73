using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	/// <summary>
	/// A digest challenge: the scheme name and its parameters as received.
	/// </summary>
	public class Challenge : ISIPMessagePart, ISIPCloneable<Challenge>
	{
		/// <summary>
		/// "Digest" scheme
		/// </summary>
		public string AuthScheme { get; private set; }
		/// <summary>
		/// authentication parameter
		/// </summary>
		public IEnumerable<DigestElement> AuthParam { get; private set; }
		#region API for WWW-Authentication header
		/// <summary>
		/// constructor that uses parameters
		/// </summary>
		public Challenge(
			/// <summary>
			///  scheme like "Digest"
			/// </summary>
			string auth,
			/// <summary>
			/// autentication parameter in form od DigestElements
			/// </summary>
			IEnumerable<DigestElement> ap)
		{
			AuthScheme = auth;
			AuthParam = ap;
		}

		/// <summary>
		/// returns element of authParam of given type
		/// </summary>
		public DigestElement GetElement(DigElementType type)
		{
			// Returns the first parameter of the type, or null when none is present.
			return AuthParam.FirstOrDefault(param => param.Type == type);
		}

		#endregion API for proxy-Authentication header
		#region ISIPMessagePart implementation
		/// <summary>
		/// returns string representation
		/// </summary>
		public string SIPStringPart()
		{
			// Parameters are joined with ", ", e.g. Digest realm="a", nonce="b".
			return AuthScheme + " " + Util.InnerSepPrintList(AuthParam.Cast<ISIPMessagePart>(), ", ");
		}
		#endregion (ISIPMessagePart implementation
		#region ISIPCloneable

		/// <summary>
		/// Makes copy of itself
		/// </summary>
		public Challenge SIPClone()
		{
			return new Challenge(AuthScheme, SIPClonableUtils.SIPCloneEnum(AuthParam));
		}
		/// <summary>
		/// Override of Equals method
		/// </summary>
		public override bool Equals(Object obj)
		{
			Challenge ac = obj as Challenge;

			if (ac == null)
				return false;

			// Throws if this AuthScheme is null.
			if (!AuthScheme.Equals(ac.AuthScheme))
				return false;
			
			// Only checks that this challenge's parameters occur in the other one, so a challenge
			// with extra parameters still compares equal from this side.
			foreach (DigestElement de in AuthParam)
			{
				if (!ac.AuthParam.Contains(de))
					return false;
			}
			return true;
		}


		#endregion ISIPCloneable
	}
}
