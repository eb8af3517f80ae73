/*
 * Reads and writes application/dtmf SIP INFO bodies, which carry only the signal number. A parsed
 * signal always gets the fixed duration 240.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class parses the content of dtmf SIP INFO messages (application/dtmf).
    /// </summary>
    public class ApplicationDtmfParser : IContentParser<DtmfSignal>
    {
        public string ContentType
        {
            get { return "application/dtmf"; }
        }

        public DtmfSignal Parse(string content)
        {
            int signal = 0;
            // Surrounding whitespace is trimmed before parsing, so " 5\r\n" gives signal 5. A body
            // that is not an integer returns null.
            if (Int32.TryParse(content.Trim(), out signal))
                return new DtmfSignal(signal, 240);
            else return null;
        }

        public static string Serialize(DtmfSignal signal)
        {
            var content = DtmfNamedEventConverter.DtmfNamedEventsToString(signal.Signal);
            return String.Format("{0}", content);
        }
    }
}
