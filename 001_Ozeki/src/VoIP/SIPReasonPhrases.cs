/*
 * Maps SIP status codes to their reason phrases: the constructor fills a fixed table once, and
 * GetReasonPhrase looks a code up, falling back to "Unknown" for any code not in the table.
 * MessageFactory uses it when a response is built without its own phrase or with an empty one.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Dictionary of reason phrases indexed by status code.
    /// </summary>
    public class SIPReasonPhrases
    {
        /// <summary>
        /// Keyed by the numeric status code; it is filled only in the constructor and no shown
        /// member changes it afterwards.
        /// </summary>
        private Dictionary<int, string> Phrases;

        /// <summary>
        /// Each indexer assignment adds or overwrites an entry, so a repeated code would keep only
        /// its last phrase; the codes listed here are all distinct. Codes left out, such as 201 or
        /// 409, get "Unknown" from GetReasonPhrase.
        /// </summary>
        public SIPReasonPhrases()
        {
            Phrases = new Dictionary<int, string>();
            Phrases[100] = "Trying";
            Phrases[180] = "Ringing";
            Phrases[181] = "Call Is Being Forwarded";
            Phrases[182] = "Queued";
            Phrases[183] = "Session Progress";
            Phrases[200] = "OK";
            Phrases[202] = "Accepted";
            Phrases[300] = "Multiple Choices";
            Phrases[301] = "Moved Permanently";
            Phrases[302] = "Moved Temporarily";
            Phrases[305] = "Use Proxy";
            Phrases[380] = "Alternative Service";
            Phrases[400] = "Bad Request";
            Phrases[401] = "Unauthorized";
            Phrases[402] = "Payment Required";
            Phrases[403] = "Forbidden";
            Phrases[404] = "Not Found";
            Phrases[405] = "Method Not Allowed";
            Phrases[406] = "Not Acceptable";
            Phrases[407] = "Proxy Authentication Required";
            Phrases[408] = "Request Timeout";
            Phrases[410] = "Gone";
            Phrases[413] = "Request Entity Too Large";
            Phrases[414] = "Request-URI Too Long";
            Phrases[415] = "Unsupported Media Type";
            Phrases[416] = "Unsupported URI Scheme";
            Phrases[420] = "Bad Extension";
            Phrases[421] = "Extension Required";
            Phrases[423] = "Interval Too Brief";
            Phrases[480] = "Temporarily Unavailable";
            Phrases[481] = "Call/Transaction Does Not Exist";
            Phrases[482] = "Loop Detected";
            Phrases[483] = "Too Many Hops";
            Phrases[484] = "Address Incomplete";
            Phrases[485] = "Ambiguous";
            Phrases[486] = "Busy Here";
            Phrases[487] = "Request Terminated";
            Phrases[488] = "Not Acceptable Here";
            Phrases[489] = "Event Package Not Supported";
            Phrases[491] = "Request Pending";
            Phrases[493] = "Undecipherable";
            Phrases[500] = "Server Internal Error";
            Phrases[501] = "Not Implemented";
            Phrases[502] = "Bad Gateway";
            Phrases[503] = "Service Unavailable";
            Phrases[504] = "Server Time-out";
            Phrases[505] = "Version Not Supported";
            Phrases[513] = "Message Too Large";
            Phrases[600] = "Busy Everywhere";
            Phrases[603] = "Decline";
            Phrases[604] = "Does Not Exist Anywhere";
            Phrases[606] = "Not Acceptable";
        }

        /// <summary>
        /// Gets a sting for a given status code value.
        /// </summary>
        /// <param name="code">The code as an integer.</param>
        /// <returns>The reason phrase.</returns>
        public string GetReasonPhrase(int code)
        {
            string result;
            // TryGetValue leaves result null when the code is missing instead of throwing as the
            // indexer would; for example, looking up 201 finds no entry and leaves result null.
            Phrases.TryGetValue(code, out result);
            if (result == null)
            {
                result = "Unknown";
            }
            return result;
        }
    }
}
