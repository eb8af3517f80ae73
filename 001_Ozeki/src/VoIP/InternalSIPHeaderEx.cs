/*
 * Converts between the parsed Header type and the name/value SIPHeader, and adds lists of
 * SIPHeader to a message as extension headers.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public static class InternalSIPHeaderEx
    {
        public static SIPHeader ToSIPHeader(this Header header)
        {
            var split = header.SIPStringPart();
            string name = string.Empty;
            string val = string.Empty;

            // Splits at the first colon only, so 'Subject: a:b' gives name 'Subject' and value
            // 'a:b'. With no colon, both name and value stay empty strings.
            for (int i = 0; i < split.Length; i++)
            {
                if (!split[i].Equals(':')) continue;

                name = split.Substring(0, i).Trim();
                val = split.Substring(i + 1, split.Length - i - 1).Trim();
                break;
            }

            return new SIPHeader(name, val);
        }

        public static Header ToSIPHeader(this SIPHeader header)
        {
            return new ExtensionHeader(header.HeaderName, header.Value);
        }

        /// <summary>
        /// Headers are added in enumeration order, and the same message is returned so calls can be
        /// chained.
        /// </summary>
        public static SIPMessage AddAdditionalHeaders(this SIPMessage msg, IEnumerable<SIPHeader> additionalHeaders)
        {
            foreach (var header in additionalHeaders)
            {
                var newHeader = new ExtensionHeader(header.HeaderName, header.Value);
                msg.AddHeader(newHeader);
            }

            return msg;
        }
    }
}
