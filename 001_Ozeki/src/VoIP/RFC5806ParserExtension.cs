/*
 * Parses Diversion headers for a SIP 3261 parser by claiming that header name and reading a
 * name-address followed by semicolon-separated name=value parameters. The parsed pieces are handed
 * to the Diversion header class, which sorts known parameters from extensions. The extension
 * reports RFC 5806 and a single dependency on RFC 3261.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP 
{
	public class RFC5806ParserExtension : SIPParserExtension
	{
		public RFC5806ParserExtension(SIP3261Parser parser) : base (parser) {}
		
        public override int RFCNumber 
		{ 
			get 
			{
				return 5806;
			} 
		}
		
		public override IEnumerable<int> GetRFCDependencies
		{
			get
			{
				return new int[]{3261};
			}
		}
		
		public override AbstractExtensionHeader ParseExtensionHeader (string headerName)
		{
			// The header name is lower-cased before comparing, so any casing matches; any other
			// name yields null.
			if (headerName.ToLower () == "diversion")
				return this.PDiversion ();
			return null;
		}
		
		private Diversion PDiversion ()
		{
			SIPParser.SkipSpaces ();
			NameAddress na = this.SIPParser.PNameAddr(false);
			this.SIPParser.SkipSpaces ();
            // Each item must start with ';', and spaces after the ';' are skipped before the
            // parameter itself is read.
            ArrayList paramList = this.SIPParser.Many(() =>
			{
                if (!this.SIPParser.PChar(';'))
                    return null;
                this.SIPParser.SkipSpaces();
				return this.PDiversionParam();
			});
            GenericParam[] diversionParams = paramList.Cast<GenericParam>().ToArray();
            return new Diversion(na, diversionParams);
		}
		
		private GenericParam PDiversionParam ()
		{
            var name = SIPParser.PToken();
            if (name == null)
				return null;
            if (!SIPParser.PChar('='))
				return null;
			string value = this.SIPParser.PToken ();
			// A value that is not a token is read as a quoted string and wrapped in double quotes
			// again, so the stored value keeps its quotes and is written back quoted.
			if (value == null)
				value = "\"" + this.SIPParser.PQuotedString () + "\"";
			return new GenericParam (name, value);
		}
    }
}
