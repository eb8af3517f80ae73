/*
 * Holds the credentials of an Authorization header and hands printing, cloning and equality to the
 * Credentials object, adding only the header-name prefix.
 */
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Authorization" header
	/// </summary>
	public sealed class Authorization : Header, ISIPCloneable<Authorization>
	{
		/// <summary>
		/// Gets the credentials.
		/// </summary>
		/// <value>The credentials.</value>
		public Credentials Credentials
		{
			get;
			private set;
		}
		

		public Authorization(Credentials credentials)
		{
			Credentials = credentials;
		}

		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.Authorization;
			}
		}
		
		public override string SIPStringPart()
		{
			// Credentials is not null-checked here, in SIPClone or in Equals, so a header built
			// with null throws NullReferenceException from each of them.
			return "Authorization: " + Credentials.SIPStringPart();
		}
		
		public Authorization SIPClone()
		{
			return new Authorization(Credentials.SIPClone());
		}

		public override Header Clone()
		{
			return SIPClone();
		}

		public override bool Equals(System.Object obj)
	    {
			Authorization bs = obj as Authorization;
	        if (bs == null)
	        {
	            return false;
	        }

			if (!Credentials.Equals(bs.Credentials))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
