/*
 * Dialplan result that disconnects the call with a status code, 486 unless changed, and an
 * optional reason phrase.
 */
using System;

namespace Ozeki.VoIP
{
    public class RejectDestination : IDialplanResult
    {
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; } 

        public RoutingResultType Type
        {
            get { return RoutingResultType.Disconnect; }
        }

        public RejectDestination()
        {
            StatusCode = 486;
        }
    }
}
