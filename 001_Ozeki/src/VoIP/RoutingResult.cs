/*
 * Outcome of routing a call, made of a status, the dialplan result, the destination extension, the
 * extension status and an error response.
 */
using System.Text;

namespace Ozeki.VoIP
{    
    public class RoutingResult
    {
        public RoutingResultStatus Status { get; private set; }

        public RoutingErrorResponse Error { get; set; }

        public RoutingState LastRoutingState { get; set; }

        public IExtensionBase DestinationExtension { get; set; }

        public IDialplanResult DialplanResult { get; set; }

        /// <summary>
        /// Returns dialplan destination.
        /// </summary>
        public Destination DialplanDestination
        {
            // Null whenever the dialplan result is not a Destination, such as a redirect or a
            // reject.
            get { return DialplanResult as Destination; }
        }

        /// <summary>
        /// Returns the dial info of the dialplan destination.
        /// </summary>
        public DialInfo CalleeDialInfo
        {
            get { return DialplanDestination == null ? null : DialplanDestination.DialInfo; }
        }

        public ExtensionStatusResult ExtensionStatus { get; set; }
        
        /// <summary>
        /// Error starts as a NotFound response and LastRoutingState as Calling, so callers need to
        /// set them only when the outcome differs.
        /// </summary>
        public RoutingResult(RoutingResultStatus status, IDialplanResult dialplanResult=null)
        {
            Status = status;
            DialplanResult = dialplanResult;
            Error = new RoutingErrorResponse(ResponseCodes.NotFound);
            LastRoutingState = RoutingState.Calling;
        }

        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder ();
            // Shows the status, followed by the destination extension when one is set.
            sb.Append (OzA_NiceTypeName.Get (Status));

            if (DestinationExtension != null) {
                sb.Append ("; Dest:" + DestinationExtension.ToString ());
            }
            return sb.ToString ();
        }
    }
}
