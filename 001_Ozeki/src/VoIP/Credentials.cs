using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{

	/// <summary>
	/// credential element. Credentials will be used for include in sip messages
	/// independent due to the attribute Proxy-Authorization and Authorization 
	/// </summary>
	/// <param name="credentialType">type may specify a header Proxy-Authorization or Authorization.</param>
	/// <param name="ds">sequence of DigestElement</param>
	public class Credentials : ISIPMessagePart, ISIPCloneable<Credentials>
	{
		#region ISIPMessagePart
		/// <summary>
		/// Returns value of header._
		/// </summary>
		public string SIPStringPart()
		{
			// Elements are joined with "," without a space, unlike Challenge which uses ", ".
			return CredentialType + " " + Util.InnerSepPrintList(DigResp.Cast<ISIPMessagePart>(), ",");
		}
		#endregion ISIPMessagePart
		/// <summary>
		/// returns required element
		/// </summary>
		public DigestElement GetResponseItem(DigElementType t)
		{
			// Returns the first element of type t, or null if none.
			foreach (DigestElement d in DigResp)
				if (d.Type == t)
					return d;
			return null;

		}

		#region API
		/// <summary>
		/// getter for response element.
		/// </summary>
		public IEnumerable<DigestElement> DigResp { get; private set; }

		/// <summary>
		/// getter for header type
		/// </summary>
		public string CredentialType { get; private set; }

		#endregion // API
		#region ISIPCloneable

		/// <summary>
		/// Makes copy of itself
		/// </summary>
		public Credentials SIPClone()
		{
			// DigResp is enumerated twice, once to size the array and once to fill it.
			var ds = new DigestElement[DigResp.Count()];
			int i = 0;
			foreach (DigestElement de in DigResp)
			{
				ds[i++] = de.SIPClone();
			}
			return new Credentials(CredentialType, ds);
		}

		/// <summary>
		/// Override of Equals method
		/// </summary>
		public override bool Equals(Object obj)
		{
			Credentials dre = obj as Credentials;

			if (dre == null)
				return false;

			// Throws if this CredentialType is null.
			if (!CredentialType.Equals(dre.CredentialType))
				return false;

			// One-sided containment check: extra elements in dre still give equality.
			foreach (DigestElement de in DigResp)
			{
				if (!dre.DigResp.Contains(de))
					return false;
			}
			return true;
		}
		#endregion // ISIPCloneable
		public Credentials(string credentialType, IEnumerable<DigestElement> ds)
		{
			// The sequence is stored as given, not copied.
			DigResp = ds;
			CredentialType = credentialType;
		}

	}
}
