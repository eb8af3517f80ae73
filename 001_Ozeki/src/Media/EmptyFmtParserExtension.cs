using Ozeki.Common;

namespace Ozeki.Media
{
	/// <summary>
	/// This class extends the SDPParser with the EmptyFmt parser extension.
	/// </summary>
	internal class EmptyFmtParserExtension : AbstractSDPFieldParserExtension
	{
		/// <summary>
		/// Creates a new instance of this object.
		/// </summary>
		/// <param name="parser">The parser parent SDP parser.</param>
		public EmptyFmtParserExtension(SDP4566Parser parser)
			: base(parser)
		{
		}

		/// <summary>
		/// Parses an SDPMedia field disobeying the requirement of having correct values in the field
		/// </summary>
		/// <returns>The parsed <see cref="Ozeki.Media.SDPMedia"/> object.</returns>
		public override SDPField Parse()
		{
			return PMediaField();
		}

		internal SDPMedia PMediaField()
		{
			if(!ItsSDPParser.PString("m="))
			{
				return null;
			}

			string media = ItsSDPParser.PMedia();
			if(media == null)
			{
				ItsSDPParser.ParseFailed();
			}

			if(!ItsSDPParser.PSpace())
			{
				ItsSDPParser.ParseFailed();
			}
			uint? port = ItsSDPParser.PPort();
			if(!port.HasValue)
			{
				ItsSDPParser.ParseFailed();
			}
			uint portnum = 0;
			if(ItsSDPParser.PChar('/'))
			{
				uint? integer = ItsSDPParser.PInteger();
				if(!integer.HasValue)
				{
					ItsSDPParser.ParseFailed();
				}
				portnum = (uint)integer.Value;
			}
			if(!ItsSDPParser.PSpace())
			{
				ItsSDPParser.ParseFailed();
			}
			string proto = ItsSDPParser.PProto();
			if(!ItsSDPParser.PCrLf())
			{
				ItsSDPParser.ParseFailed();
			}

			// The fmt list is never read, so the resulting media has no formats. This lets an m=
			// line that has no payload types still parse.
			return new SDPMedia(media,proto,(uint)port.Value,portnum);
		}
	}
}
