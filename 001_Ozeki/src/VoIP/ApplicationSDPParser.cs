using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Implements an IContentParser to parse application/sdp content type objects.
	/// </summary>
	public class ApplicationSDPParser : IContentParser<SDPMessage>
	{
		private ISDPParser _sdpParser;

		/// <summary>
		/// Constructor - gets existing message parser
		/// </summary>
		/// <param name="container"></param>
		public ApplicationSDPParser(DependencyContainer container)
		{
			// The SDP parser is resolved once here, so the container must already hold an
			// ISDPParser registration.
			_sdpParser = container.Resolve<ISDPParser>();
		}

		/// <summary>
		/// Gets the current content type
		/// </summary>
		public string ContentType
		{
			get { return "application/sdp"; }
		}

		/// <summary>
		/// Parses sdp content
		/// </summary>
		/// <param name="content"></param>
		/// <returns></returns>
		public SDPMessage Parse(string content)
		{
			// Parsing is passed straight to the resolved parser; empty or malformed content is
			// handled there.
			return _sdpParser.Parse(content);
		}
	}
}
