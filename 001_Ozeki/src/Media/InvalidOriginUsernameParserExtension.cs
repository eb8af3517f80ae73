using System;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{
	/// <summary>
	/// This class extends the parser to parse an origin parameter with space usernames.
	/// </summary>
	internal class InvalidOriginUsernameParserExtension : AbstractSDPFieldParserExtension
	{
		/// <summary>
		/// This constructor initializes the parser with a parent parser.
		/// </summary>
		/// <param name="parser">The parent parser.</param>
		public InvalidOriginUsernameParserExtension(SDP4566Parser parser)
			: base(parser)
		{
		}

		/// <summary>
		/// This method parses the input data to form the field. 
		/// </summary>
		/// <returns>The parsed SDPField object.</returns>
		public override SDPField Parse()
		{
			if(!ItsSDPParser.PString("o="))
			{
				return null;
			}
			string origin = ItsSDPParser.PGetLine();
			// The result of PCrLf is ignored, so an origin on the final line without a line break
			// still parses.
			ItsSDPParser.PCrLf();
			string[] t = origin.Split(' ');
			if(t.Length < 6)
			{
				return null;
			}
			
			// Any tokens beyond the usual five fields belong to the username, which may contain
			// spaces. For example "a b 1 2 IN IP4 x" gives the username "a-b".
			string[] uname = new string[t.Length-5];
			
			for(int i = 0; i < uname.Length; i++)
			{
				uname[i] += t[i];
			}
			string username = string.Join("-", uname);
			// After reversing, the fields are counted from the end: t[0] is the address, t[3] the
			// session id and t[4] the version token.
			Array.Reverse(t);
			string address = t[0];
			
			ulong sessid;
			if(!ulong.TryParse(t[3], out sessid))
			{
				return null;
			}
			string sessname = t[4];
			return new SDPOrigin(username, sessname, sessid, NetType.Internet, AddressType.IP4 , address);
		}
	}
}
