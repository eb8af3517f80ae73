/*
 * Wraps the digest elements of an Authentication-Info header. It prints them as one
 * comma-separated line, clones them element by element through SIPClonableUtils, and compares two
 * headers only by their element sequences.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	internal sealed class AuthenticationInfo : Header, ISIPCloneable<AuthenticationInfo>
	{
		/// <summary>
		/// Gets the authentication info.
		/// </summary>
		/// <value>The authentication info.</value>
		public IEnumerable<DigestElement> AuthInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.AuthenticationInfo"/> class.
		/// </summary>
		/// <param name="authInfo">Auth info.</param>
		public AuthenticationInfo(IEnumerable<DigestElement> authInfo)
		{
			AuthInfo = authInfo;
		}

		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.AuthenticationInfo;
			}
		}
		
		public override string SIPStringPart()
		{
			// Each DigestElement prints itself as an ISIPMessagePart, and the parts are joined
			// with ", " after the header name. A null AuthInfo makes Cast throw
			// ArgumentNullException.
			return "Authentication-Info: " + Util.InnerSepPrintList(AuthInfo.Cast<ISIPMessagePart>(), ", ");
		}
		
		public AuthenticationInfo SIPClone()
		{
			return new AuthenticationInfo(SIPClonableUtils.SIPCloneEnum(AuthInfo));
		}
		
		public override Header Clone()
		{
			return SIPClone();
		}
		
		public override bool Equals(System.Object obj)
	    {
			// Null or any object that is not an AuthenticationInfo is unequal; otherwise only the
			// digest element sequences decide.
			AuthenticationInfo bs = obj as AuthenticationInfo;
	        if (bs == null)
	        {
	            return false;
	        }

			if (!EnumUtils.StructuralEquality(AuthInfo, bs.AuthInfo))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
