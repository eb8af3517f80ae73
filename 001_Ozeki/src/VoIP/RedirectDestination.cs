/*
 * Dialplan result that asks the caller to retry elsewhere. Both constructors wrap the target in a
 * MovedTemporarily RedirectionInfo, and ReasonPhrase stays null until it is set.
 */
using System;

namespace Ozeki.VoIP
{
    public class RedirectDestination : IDialplanResult
    {
        public RoutingResultType Type
        {
            get { return RoutingResultType.ClientRedirection; }
        }
        public string ReasonPhrase { get; set; } 
        
        public RedirectionInfo RedirectionInfo { get; set; }

        public RedirectDestination(SIPAddress target)
        {
            RedirectionInfo = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
        }

        public RedirectDestination(string target)
        {
            RedirectionInfo = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
        }
    }
}
