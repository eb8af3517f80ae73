/*
 * Header objects for INFO-related SIP extension headers. RecvInfo holds a list of package names
 * and renders it as a Recv-Info line, joining the names with a comma and a space. Its Clone copies
 * the names into a new array, so the copy does not share the original sequence object.
 * InfoPackageHeader stores only a name through its base class and returns null from both
 * SIPStringPart and Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
	class InfoPackageHeader : AbstractExtensionHeader
	{
		public IEnumerable<GenericParam> ReplacesParam { get; private set; }

		public InfoPackageHeader(string name) : base(name)
		{
		}

		public override string SIPStringPart()
		{
			return null;
		}

		public override Header Clone()
		{
			return null;
		}
	}

	class RecvInfo : AbstractExtensionHeader
	{
		public IEnumerable<string> PackagesParam { get; private set; }

		public RecvInfo(IEnumerable<string> packages)
			: base("Recv-Info")
		{
			PackagesParam = packages;
		}

		/// <summary>
		/// Returns the SIP message as a string
		/// </summary>
		public override string SIPStringPart()
		{
			StringBuilder b = new StringBuilder();
			b.Append("Recv-Info: ");
			
			b.Append(Util.InnerSepPrintObjectList(PackagesParam, ", "));

			return b.ToString();
		}

		public override Header Clone()
		{
			string[] params_ = new string[PackagesParam.Count()];
			int i = 0;
			foreach (string par in PackagesParam)
				params_[i++] = par;
			return new RecvInfo(params_);
		}
	}
}
