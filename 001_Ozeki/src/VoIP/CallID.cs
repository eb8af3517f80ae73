/*
 * Holds a Call-ID header value as a plain string, printed after the header name, copied as-is on
 * clone and compared for equality.
 */
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Call-ID" header
	/// </summary>
	public sealed class CallID : Header, ISIPCloneable<CallID>
	{
	    /// <summary>
	    /// Gets the value.
	    /// </summary>
	    /// <value>The value.</value>
	    public string Value { get; private set; }

	    public CallID(string value)
		{
			Value = value;
		}

		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.CallID;
			}
		}
		
		public override string SIPStringPart()
		{
			return "Call-ID: " + Value;
		}
		
		public CallID SIPClone()
		{
			return new CallID(Value);
		}

		public override Header Clone()
		{
			return SIPClone();
		}

		public override bool Equals(System.Object obj)
	    {
			CallID bs = obj as CallID;
	        if (bs == null)
	        {
	            return false;
	        }

			// string.Equals is ordinal and case-sensitive, so "abc" and "ABC" differ; a null Value
			// throws NullReferenceException here.
			if (!Value.Equals(bs.Value))
			{
				return false;
			}

	        return true;
	    }
	}
}
