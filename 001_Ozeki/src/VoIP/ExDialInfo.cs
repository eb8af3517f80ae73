/*
 * Extension helpers that create DialInfo objects and convert them to and from InternalDialInfo by
 * copying the same five values.
 */
namespace Ozeki.VoIP
{

    public static class ExDialInfo
    {
        public static DialInfo Create(string dialed, string callerDisplay, string callerID, SIPAddress sipDialed, SIPAddress sipCallerID)
        {
            return new DialInfo(dialed, callerDisplay, callerID, sipDialed, sipCallerID);
        }

        public static InternalDialInfo ToInternalDialInfo(this DialInfo dialInfo)
        {
            return new InternalDialInfo(dialInfo.Dialed, dialInfo.CallerDisplay, dialInfo.CallerID, dialInfo.SIPDialed,
                dialInfo.SIPCallerID);
        }

        public static DialInfo ToDialInfo(this InternalDialInfo dialInfo)
        {
            var dialed = dialInfo.Dialed;
            var callerID = dialInfo.CallerID;

            // A missing plain dialed string or caller id is taken from the SIP address's Address,
            // so the rebuilt DialInfo has its dialed text filled whenever a SIP address exists.
            if (dialed == null && dialInfo.SIPDialed != null)
            {
                dialed = dialInfo.SIPDialed.Address;
            }


            if (callerID == null && dialInfo.SIPCallerID != null)
            {
                callerID = dialInfo.SIPCallerID.Address;
            }

            return new DialInfo(dialed, dialInfo.CallerDisplay, callerID, dialInfo.SIPDialed, dialInfo.SIPCallerID);
        }


        public static DialInfo Create(string dialed, SIPAddress sipDialed)
        {
            // A SIP address takes precedence; the string is parsed only when no address is given.
            if (sipDialed != null)
            {
                return new DialInfo(sipDialed);
            }
            else
            {
                return new DialInfo(dialed);
            }

        }

        public static void SetCallerID(this DialInfo dialInfo, string callerID)
        {
            // Only the plain caller id changes; SIPCallerID keeps its earlier value.
            dialInfo.CallerID = callerID;
        }
    }
}
