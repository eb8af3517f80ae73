using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Accept" header
	/// </summary>
	public sealed class Accept : Header, ISIPCloneable<Accept>
	{
		/// <summary>
		/// Gets the accept ranges.
		/// </summary>
		/// <value>The accept ranges.</value>
		public IEnumerable<AcceptRange> AcceptRange
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.Accept"/> class.
		/// </summary>
		/// <param name="acceptRange">Accept range.</param>
		public Accept(IEnumerable<AcceptRange> acceptRange)
		{
			// Stores the sequence as given and does not copy it, so later changes to a list passed
			// in show through.
			AcceptRange = acceptRange;
		}		

		/// <summary>
		/// Initializes a new empty instance of the <see cref="Ozeki.VoIP.Accept"/> class.
		/// </summary>
		public Accept()
		{
			AcceptRange = new List<AcceptRange> ();
		}
		
		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.Accept;
			}
		}
		
		public override string SIPStringPart()
		{
		    // A null list prints the bare "Accept: " prefix instead of throwing.
		    if (AcceptRange == null)
		    {
		        return "Accept: ";
		    }

		    // Entries are joined with ", ".
		    return "Accept: " + Util.InnerSepPrintList(AcceptRange.Cast<ISIPMessagePart>(), ", ");
		}

		public Accept SIPClone()
		{
			// Deep copy made element by element through each range's SIPClone.
			return new Accept(SIPClonableUtils.SIPCloneEnum(AcceptRange));
		}
		
		public override Header Clone()
		{
			return SIPClone();
		}
		
		public override bool Equals(System.Object obj)
	    {
			Accept bs = obj as Accept;
	        if (bs == null)
	        {
	            return false;
	        }

			// Equal when the ranges match element by element. Nothing here shows whether order
			// matters.
			if (!EnumUtils.StructuralEquality(AcceptRange, bs.AcceptRange))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
