namespace Ozeki.VoIP
{
    public static class CallStateEx
    {
        /// <summary>
        /// Created counts as pending, so a call not yet started is treated like one that is ringing
        /// or in setup.
        /// </summary>
        public static bool IsPendingCall(this CallState state)
        {
            return
                state == CallState.Created
                || state.IsRinging()
                || state.IsInSetupCall();
        }

        public static bool IsInSetupCall(this CallState state)
        {
            return state == CallState.Setup;
        }

        public static bool IsRinging(this CallState state)
        {
            switch (state)
            {
                case CallState.Ringing:
                case CallState.RingingWithEarlyMedia:
                case CallState.Queued:
                case CallState.Forwarding:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Relies on enum order: every state declared from LocalHeld through InCall (the held
        /// states, Transferring and InCall) counts as in call, so reordering CallState changes
        /// this result.
        /// </summary>
        public static bool IsInCall(this CallState state)
        {
            return
                state >= CallState.LocalHeld &&
                state <= CallState.InCall;
        }

        public static bool IsHeld(this CallState state)
        {
            return state == CallState.RemoteHeld
                || state == CallState.LocalHeld
                || state == CallState.InactiveHeld;
        }

        /// <summary>
        /// Also order-based: any state declared after InCall counts as ended, plus Error wherever
        /// it is declared.
        /// </summary>
        public static bool IsCallEnded(this CallState state)
        {
            return state > CallState.InCall || state == CallState.Error;
        }

        /// <summary>
        /// Local media flows while ringing with early media, in call, locally held or transferring;
        /// RemoteHeld is excluded.
        /// </summary>
        public static bool IsMediaCommunication(this CallState state)
        {
            switch (state)
            {
                case CallState.RingingWithEarlyMedia:
                case CallState.InCall:
                case CallState.LocalHeld:
                case CallState.Transferring:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Remote media counts RemoteHeld but not LocalHeld, the reverse of IsMediaCommunication.
        /// </summary>
        public static bool IsRemoteMediaCommunication(this CallState state)
        {
            switch (state)
            {
                case CallState.RingingWithEarlyMedia:
                case CallState.InCall:
                case CallState.RemoteHeld:
                    return true;
                default:
                    return false;
            }
        }
    }

}
