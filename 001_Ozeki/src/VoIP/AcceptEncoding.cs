using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Accept-Encoding header; a list of encodings joined with ", ".
    /// </summary>
    internal sealed class AcceptEncoding : Header, ISIPCloneable<AcceptEncoding>
	{
		/// <summary>
		/// Gets the accepted encodings.
		/// </summary>
		/// <value>The accepted encodings.</value>
		public IEnumerable<Encoding> Encoding
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AcceptEncoding"/> class.
		/// </summary>
		/// <param name="encoding">Encoding.</param>
		public AcceptEncoding(string encoding)
		{
			// The single-string form wraps the value as a one-element list.
			Encoding = new Encoding[]{new Encoding(encoding)};
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.AcceptEncoding"/> class.
		/// </summary>
		/// <param name="encoding">Encoding.</param>
		public AcceptEncoding(IEnumerable<Encoding> encoding)
		{
			// The sequence is kept by reference, not copied.
			Encoding = encoding;
		}
		
		/// <summary>
		/// Initializes a new empty instance of the <see cref="Ozeki.VoIP.AcceptEncoding"/> class.
		/// </summary>
		public AcceptEncoding()
		{
			Encoding = new List<Encoding>();
		}
		
		public override bool Equals(System.Object obj)
	    {
	        // Same-reference shortcut before the structural comparison.
	        if (obj == this)
	        {
	            return true;
	        }
	        if (!(obj is AcceptEncoding))
	        {
	            return false;
	        }

	        // Compares the lists element by element through EnumUtils. GetHashCode is not
	        // overridden here.
	        return EnumUtils.StructuralEquality(Encoding, ((AcceptEncoding)obj).Encoding);
	    }

		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.AcceptEncoding;
			}
		}
		
		public override string SIPStringPart()
		{
			// A null list prints only the header name and colon.
			if (Encoding == null)
			{
				return "Accept-Encoding: ";
			}
			return "Accept-Encoding: " + Util.InnerSepPrintList(Encoding.Cast<ISIPMessagePart>(), ", ");
		}
		
		public AcceptEncoding SIPClone()
		{
			// Clones each encoding element.
			return new AcceptEncoding(SIPClonableUtils.SIPCloneEnum(Encoding));
		}
		
        public override Header Clone()
        {
            return SIPClone();
        }
	}
}
