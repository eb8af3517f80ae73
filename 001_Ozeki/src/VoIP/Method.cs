/*
 * Represents a SIP request method as a MethodType plus its text token. The six known tokens map to
 * enum values and any other text becomes an extension. Equality and hashing compare known methods
 * by type alone and extensions by token, so two extensions with different tokens stay distinct.
 */
using System;

namespace Ozeki.VoIP
{
    public class Method : ISIPMessagePart, ISIPCloneable<Method>
    {
		/// <summary>
		/// Tokens of extension methods the stack handles.
		/// </summary>
		public const string SipInfo = "INFO";
		public const string SipRefer = "REFER";

		/// <summary>
		/// Gets a value indicating what type the method has.
		/// </summary>
		/// <value>The type.</value>
		public MethodType Type
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the token which represents the method type if it is known, else an extension token.
		/// </summary>
		/// <value>The token.</value>
		public string Token
		{
			get;
			private set;
		}

	    /// <summary>
	    /// Stores the pair as given, without checking that the token matches the type.
	    /// </summary>
	    public Method(MethodType v, string t)
		{
			Type = v;
			Token = t;
		}

		/// <summary>
		/// Matching is exact and case-sensitive: "INVITE" becomes MethodType.Invite, but "invite"
		/// or "INFO" becomes Extension with that text kept as the token. A null m throws
		/// NullReferenceException.
		/// </summary>
		public Method(string m)
		{
			if (m.Equals("INVITE"))
			{
				Type = MethodType.Invite;
				Token = "INVITE";
			}
			else if (m.Equals("ACK"))
			{
				Type = MethodType.Ack;
				Token = "ACK";
			}
			else if (m.Equals("BYE"))
			{
				Type = MethodType.Bye;
				Token = "BYE";
			}
			else if (m.Equals("CANCEL"))
			{
				Type = MethodType.Cancel;
				Token = "CANCEL";
			}
			else if (m.Equals("OPTIONS"))
			{
				Type = MethodType.Options;
				Token = "OPTIONS";
			}
			else if (m.Equals("REGISTER"))
			{
				Type = MethodType.Register;
				Token = "REGISTER";
			}
			else
			{
				Type = MethodType.Extension;
				Token = m;
			}
		}

	    public string SIPStringPart()
		{
			return Token;
		}

		public static Method CreateMethod(MethodType m)
		{
			switch (m)
			{
				case MethodType.Ack:
					return new Method(m, "ACK");
				case MethodType.Bye:
					return new Method(m, "BYE");
				case MethodType.Cancel:
					return new Method(m, "CANCEL");
				case MethodType.Invite:
					return new Method(m, "INVITE");
				case MethodType.Options:
					return new Method(m, "OPTIONS");
				case MethodType.Register:
					return new Method(m, "REGISTER");
				// Extension and any other unlisted MethodType have no fixed token here, so they
				// are rejected with an ArgumentException.
				default:
					throw new ArgumentException("CreateCSeq:" + m.ToString());
			}
		}

		public Method SIPClone()
		{
			return new Method(Type, Token);
		}

	    public override bool Equals(object obj)
	    {
	        if (obj == this)
	        {
	            return true;
	        }

	        var bs = obj as Method;
	        if (bs == null)
	        {
	            return false;
	        }

	        if (Type == MethodType.Extension)
	        {
	            return Token.Equals(bs.Token);
	        }
	        else
	        {
	            return Type == bs.Type;
	        }
	    }

	    public override int GetHashCode()
	    {        
			if (Type == MethodType.Extension)
			{
                // Extension hashes mix in the token so different extension tokens spread apart,
                // while known methods hash by type only, matching what Equals compares.
                return 23 * this.Type.GetHashCode() + this.Token.GetHashCode();
            }
			else
			{
				return Type.GetHashCode();
			}
	    }
	}
}
