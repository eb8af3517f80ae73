using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An abstract class which represents a registered SIP RFC3261 parser extension. If a class is derived from this class and registered to the SIP3261Parser, you can receive the parsing result in the correspending AbstractExtensionHeader class.
    /// </summary>
    public abstract class SIPParserExtension : CommonSIPParserExtension
    {
        /// <summary>
        /// Gets the RFC number of the registered RFC3261 extension.
        /// </summary>
        public abstract int RFCNumber { get; }

        /// <summary>
        /// Gets the RFC numbers the parser extension depends on.
        /// </summary>
        public virtual IEnumerable<int> GetRFCDependencies {
            // Null, not an empty sequence, means no dependencies; callers have to check for it.
            get { return null; }
        }

        /// <summary>
        /// Parses one SIP header.
        /// </summary>
        /// <param name="headerName">Represents the name of the SIP header that can be handled by a parser extension. The name of the SIP header is case insensitive and white spaces are allowed before or after the name.
        /// </param>
        /// <returns>AbstractExtensionHeader derived object in which the result of the SIP header parsing is stored
        /// </returns>
        public abstract AbstractExtensionHeader ParseExtensionHeader(string headerName);

        /// <summary>
        /// The owning parser is passed on to the base extension.
        /// </summary>
        protected SIPParserExtension(SIP3261Parser parser) : base(parser)
        {
        }

        /// <inheritdoc />
        public override Ozeki.VoIP.Header ParseHeader(string headerName)
        {
            // Every header handed to this extension is routed to the extension-specific parser.
            return ParseExtensionHeader(headerName);
        }
    }
}
