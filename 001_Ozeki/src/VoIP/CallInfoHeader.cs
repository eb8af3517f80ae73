using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Call-Info" header
	/// </summary>
	internal sealed class CallInfoHeader : Header, ISIPCloneable<CallInfoHeader>
	{
		/// <summary>
		/// Gets the call info.
		/// </summary>
		/// <value>The call info.</value>
		public IEnumerable<Info> Info
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CallInfoHeader"/> class.
		/// </summary>
		/// <param name="info">Info.</param>
		public CallInfoHeader(IEnumerable<Info> info)
		{
			// The sequence is kept by reference. A null value makes printing and cloning throw.
			Info = info;
		}
		
		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.CallInfo;
			}
		}
		
		public override string SIPStringPart()
		{
			// No space after the colon, unlike the other headers in this set.
			return "Call-Info:" + Util.InnerSepPrintList(Info.Cast<ISIPMessagePart>(), ", ");
		}
		
		public CallInfoHeader SIPClone()
		{
			// Clones each info element.
			return new CallInfoHeader(SIPClonableUtils.SIPCloneEnum(Info));
		}
		
		public override Header Clone()
		{
			return SIPClone();
		}

		public override bool Equals(System.Object obj)
	    {
			CallInfoHeader bs = obj as CallInfoHeader;
	        if (bs == null)
	        {
	            return false;
	        }

			// Compares the infos element by element through EnumUtils.
			if (!EnumUtils.StructuralEquality(Info, bs.Info))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
