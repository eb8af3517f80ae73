/*
 * Turns application/dtmf-relay bodies made of Signal= and Duration= lines into a DtmfSignal, and
 * writes a DtmfSignal back in the same line format.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class parses the content of dtmf-relay SIP INFO messages (application/dtmf-relay).
    /// </summary>
    public class ApplicationDtmfRelayParser : IContentParser<DtmfSignal>
    {
        public string ContentType
        {
            get { return "application/dtmf-relay"; }
        }

        public DtmfSignal Parse(string body)
        {
            int signal = -1;
            int duration = -1;

            // Lines are split on CRLF only. Keys are lowercased but not trimmed, values are
            // trimmed and lowercased, and any text after a second '=' on a line is ignored.
            string[] lines = body.Split(new[] { "\r\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                var parts = line.Split('=');
                if (parts.Length >= 2)
                {
                    string key = parts[0].ToLower();
                    string value = parts[1].Trim().ToLower();

                    if (key == "signal")
                        signal = DtmfNamedEventConverter.SignalFromString(value);
                    else if (key == "duration")
                        duration = ParseInt(value);

                }
            }

            // -1 means the field was not set. A missing Duration line or a non-integer duration
            // leaves -1, and either field at -1 returns null. For example, Signal=5 with
            // Duration=160 gives duration 160 and the signal from SignalFromString("5").
            if (signal == -1)
                return null;

            if (duration == -1)
                return null;

            return new DtmfSignal(signal, duration);
        }

        private int ParseInt(string str)
        {
            int result;
            if (Int32.TryParse(str, out result))
                return result;
            else
                return -1;
        }

        public static string Serialize(DtmfSignal signal)
        {
            var content = DtmfNamedEventConverter.DtmfNamedEventsToString(signal.Signal);
            // The signal is written through DtmfNamedEventConverter and the duration as a plain
            // number, with each line ending in CRLF.
            return String.Format("Signal={0}\r\nDuration={1}\r\n", content, signal.Duration);
        }
    }
}
