/*
 * Picks a DTMF body parser by the message's MIME type and subtype and returns that parser's
 * DtmfSignal, or null for any other type.
 */
using System;

namespace Ozeki.VoIP
{
    public static class DtmfSignalParser
    {
        private static ApplicationDtmfParser _applicationDtmfParser = new ApplicationDtmfParser();
        private static ApplicationDtmfRelayParser _applicationDtmfRelayParser = new ApplicationDtmfRelayParser();

        public static DtmfSignal Parse(string content, string mimeType, string subMimeType)
        {
            // Type and subtype are joined with a slash and compared exactly and case-sensitively.
            // So application plus dtmf-relay selects the relay parser, while
            // Application/DTMF-Relay returns null.
            string type = String.Format("{0}/{1}", mimeType, subMimeType);
            if (type == _applicationDtmfRelayParser.ContentType)
            {
                return _applicationDtmfRelayParser.Parse(content);
            }
            else if (type == _applicationDtmfParser.ContentType)
            {
                return _applicationDtmfParser.Parse(content);
            }
            else return null;
        }
    }
}
