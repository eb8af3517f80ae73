using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// represent the name and value pair.
	/// name is from set acceptable for the sip messages
	/// the value is simple pair defined like name-value-pair in 
	/// http://tools.ietf.org/html/rfc3261#section-25
	/// </summary>
	public class DigestElement : ISIPMessagePart, ISIPCloneable<DigestElement>
	{
		/// <summary>
		/// This is basic constructor.
		/// </summary>
		public DigestElement(
			/// <summary>
			/// One of admissible values given by algorithm, cnonce, digest-uri 
			/// dresponse, nc, nonce, opaque, nextnonce, qop, rspauth, realm, username
			/// </summary>
			DigElementType type,
			string value)
		{
			Name = RespString(type);
			Type = type;
			Value = value;
		}
		/// <summary>
		/// creates user defined parameter. 
		/// </summary>
		public DigestElement(string name, string value)
		{
			// User-defined parameters always get Type AuthParam, so RespString is not used for
			// them.
			Name = name;
			Type = DigElementType.AuthParam;
			Value = value;
		}

		/// <summary>
		/// getter for type.
		/// </summary>
		public DigElementType Type { get; private set; }
		/// <summary>
		/// getter for name.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// getter for value
		/// </summary>
		public string Value { get; private set; }

		/// <summary>
		/// return name part as string from DigElementType
		/// </summary>
		public static string RespString(DigElementType t)
		{
			// AuthParam has no fixed name here and makes this throw.
			switch (t)
			{
				case DigElementType.Algorithm:
					return "algorithm";
				case DigElementType.CNonce:
					return "cnonce";
				case DigElementType.DigestUri:
					return "uri";
				case DigElementType.DResponse:
					return "response";
				case DigElementType.Nc:
					return "nc";
				case DigElementType.Nonce:
					return "nonce";
				case DigElementType.Opaque:
					return "opaque";
				case DigElementType.Qop:
					return "qop";
				case DigElementType.Realm:
					return "realm";
				case DigElementType.Username:
					return "username";
				case DigElementType.Stale:
					return "stale";
				case DigElementType.Domain:
					return "domain";
				case DigElementType.NextNonce:
					return "nextnonce";
				case DigElementType.RspAuth:
					return "rspauth";
				default:
					throw new ArgumentException("Auth-param in digresp");
			}
		}
		#region ISIPMessagePart implementation
		/// <summary>
		/// string representation of the object.
		/// </summary>
		public string SIPStringPart()
		{
			// These types are written unquoted, e.g. qop=auth or nc=00000001; all others are
			// quoted, e.g. realm="x".
			if (Type == DigElementType.Algorithm ||
				Type == DigElementType.Nc ||
				Type == DigElementType.Qop ||
				Type == DigElementType.AuthParam ||
				Type == DigElementType.Stale
				)
				return Name + "=" + Value;
			else
				return Name + "=\"" + Value + "\"";
		}
		#endregion // ISIPMessagePart implementation
		#region ISIPCloneable
		/// <summary>
		/// Override of Equals method
		/// </summary>
		public override bool Equals(Object obj)
		{
			DigestElement de = obj as DigestElement;

			if (de == null)
				return false;

			if (!Name.Equals(de.Name))
				return false;

			// Throws if this Value is null.
			if (!Value.Equals(de.Value))
				return false;

			if (!Type.Equals(de.Type))
				return false;

			return true;
		}

		/// <summary>
		/// Makes copy of itself
		/// </summary>
		public DigestElement SIPClone()
		{
			// AuthParam elements must keep their custom Name, since the type constructor would
			// throw for AuthParam.
			if (Type == DigElementType.AuthParam)
				return new DigestElement(Name, Value);
			else
				return new DigestElement(Type, Value);
		}

		#endregion ISIPCloneable
	}
}
