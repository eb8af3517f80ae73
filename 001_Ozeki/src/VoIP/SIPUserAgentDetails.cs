/*
 * Holds a peer's contact, allowed methods and user-agent string, refreshed either from an OPTIONS
 * result or from the headers of a request.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class SIPUserAgentDetails
    {
        public SIPAddress Contact { get; internal set; }

        public IEnumerable<string> AllowedMethods { get; set; }

        public string UserAgent { get; set; }

        public SIPUserAgentDetails()
        {
            // AllowedMethods starts as an empty list, so readers get an empty sequence rather than
            // null before any update.
            AllowedMethods = new List<string>();
        }

        public void Update(OptionsResult optionsResult)
        {
            // Allowed methods are replaced wholesale, with a null list becoming an empty one. An
            // empty or missing user agent, however, keeps the previous value.
            AllowedMethods = optionsResult.AllowedMethods ?? new List<string>();
            if (!string.IsNullOrEmpty(optionsResult.UserAgent))
            {
                UserAgent = optionsResult.UserAgent;
            }
        }

        public void Update(Request req)
        {
            foreach (Header header in req.Headers)
            {
                if (header is UserAgentHeader)
                {
                    UserAgentHeader userAgent = header as UserAgentHeader;
                    if (!string.IsNullOrEmpty(userAgent.Value))
                    {
                        UserAgent = userAgent.Value;
                    }
                    // Only the first User-Agent header counts; the loop stops there even when that
                    // header's value is empty.
                    break;
                }
            }
        }
    }
}
