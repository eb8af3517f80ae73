namespace Ozeki.VoIP
{
    /// <summary>
    /// Maps Q.850 release cause codes to SIP call errors.
    /// </summary>
    public class Q850CauseCodeToSIPError
    {
        /// <summary>
        /// Transform calls causecode into an error message. For more informations see:
        /// http://www.cisco.com/en/US/docs/ios/12_3/iand_r/command/reference/iri_m1gt.html
        /// </summary>
        /// <param name="causeCode">Call's cause code</param>
        /// <returns>Error message which clarifies the reason why a call is terminated.</returns>
        public static CallError ToCallError(int causeCode)
        {
            // Several causes share one SIP error; e.g. causes 1, 2, 3 and 26 all give NotFound.
            switch (causeCode)
            {

                //Unallocated (unassigned) number
                case 1: return CallError.NotFound;

                //No route to specified transit network (WAN) (4)
                case 2: return CallError.NotFound;

                //No route to destination
                case 3: return CallError.NotFound;

                //User busy
                case 17: return CallError.BusyHere;

                //No user responding
                case 18: return CallError.RequestTimedOut;

                //No answer from user (user alerted).
                case 19: return CallError.TemporarilyUnavailable;

                //Subscriber absent
                case 20: return CallError.TemporarilyUnavailable;

                //Call rejected.
                case 21: return CallError.Forbidden;

                //Number changed
                case 22: return CallError.Gone;

                //Redirection to new destination
                case 23: return CallError.Gone;

                //Non-selected user clearing
                case 26: return CallError.NotFound;

                //Destination out of order. The destination indicated by the user cannot be reached because the interface is not functioning correctly, and a signaling message cannot be delivered - for example, a physical layer, data link layer, or network layer failure at the remote end. Display messages are possible. This cause value is supported in PRI NI-2.
                case 27: return CallError.BadGateway;

                //Invalid number format (address incomplete)
                case 28: return CallError.AddressIncomplete;

                //Facility rejected
                case 29: return CallError.NotImplemented;

                //Normal unspecified.
                case 31: return CallError.TemporarilyUnavailable;

                //No circuit available.
                case 34: return CallError.ServiceUnavailable;

                //Network out of order
                case 38: return CallError.ServiceUnavailable;

                //Temporary failure
                case 41: return CallError.ServiceUnavailable;

                //Switching Equipment Congestion
                case 42: return CallError.ServiceUnavailable;

                //Resources unavailable, unspecified
                case 47: return CallError.ServiceUnavailable;

                //Incoming calls barred within closed user group
                case 55: return CallError.Forbidden;

                //Bearer capability not authorized.
                case 57: return CallError.Forbidden;

                //Bearer capability not currently available
                case 58: return CallError.ServiceUnavailable;

                //Bearer capability not implemented
                case 65: return CallError.NotImplemented;

                //Only restricted digital information bearer capability is available
                case 70: return CallError.NotAcceptableHere;

                //Service or option not implemented, unspecified
                case 79: return CallError.NotImplemented;

                //User not member of closed user group
                case 87: return CallError.Forbidden;

                //Incompatible destination
                case 88: return CallError.ServiceUnavailable;

                // Invalid message, unspecified
                case 95: return CallError.BadRequest;

                //Timer expiration
                case 102: return CallError.ServerTimeout;

                //Protocol error, unspecified
                case 111: return CallError.ServerInternalError;

                //Interworking, unspecified
                case 127: return CallError.ServerInternalError;

                // Unassigned cause or not listed cause
                default: return CallError.ServerInternalError;
            }
        }
    }
}
