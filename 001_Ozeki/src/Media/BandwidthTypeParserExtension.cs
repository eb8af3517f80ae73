using System;
using Ozeki.Common;

namespace Ozeki.Media
{
	/// <summary>
	/// This class extends the SDPParser with the bandwidth type parser extension.
	/// </summary>
	internal class BandwidthTypeParserExtension : AbstractSDPFieldParserExtension
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="parser">The parent SDP parser.</param>
		public BandwidthTypeParserExtension(SDP4566Parser parser)
			: base(parser)
		{
		}

		/// <summary>
		/// Parses the input to form SDPBandwidth field. 
		/// </summary>
		/// <returns>The parsed SDPField object.</returns>
		public override SDPField Parse()
		{
			if(!ItsSDPParser.PString("b="))
			{
				return null;
			}

			// Only TIAS is accepted; any other type throws SemanticalException.
			var bwType = this.PBwType();

			if(!ItsSDPParser.PChar(':'))
			{
				ItsSDPParser.ParseFailed();
			}

			int? bandwidth = ItsSDPParser.PBandwidth();
			if(!bandwidth.HasValue)
			{
				ItsSDPParser.ParseFailed();
			}

			if(!ItsSDPParser.PCrLf())
			{
				ItsSDPParser.ParseFailed();
			}

			return new SDPBandwidth(bwType, bandwidth.Value);
		}

		private BandwidthType PBwType()
		{
			string str = ItsSDPParser.PToken();

			if(str.Equals("TIAS"))
			{
				return BandwidthType.TIAS;
			}
			throw new Ozeki.Common.SemanticalException("Bandwidth type(" + str + ") is invalid!");
		}
	}
}
