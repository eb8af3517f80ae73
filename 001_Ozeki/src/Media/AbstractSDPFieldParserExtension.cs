namespace Ozeki.Media
{
	/// <summary>
	/// Abstract class for field parsers
	/// </summary>
	public abstract class AbstractSDPFieldParserExtension
	{
		/// <summary>
		/// Parses a section of the sdp with an object parser pattern
		/// </summary>
		/// <returns>The parsed SDPField object.</returns>
		public abstract SDPField Parse();

		/// <summary>
		/// Creates a new instance of the object for the parser.
		/// </summary>
		/// <param name="parser">The SDP parser to use with the object.</param>
		protected AbstractSDPFieldParserExtension(SDP4566Parser parser)
		{
			// Extensions read their input through the parent parser, so they share its position in
			// the input.
			ItsSDPParser = parser;
		}

		/// <summary>
		/// Gets the parent SDP parser.
		/// </summary>
		protected SDP4566Parser ItsSDPParser
		{
			get;
			private set;
		}
	}
}
