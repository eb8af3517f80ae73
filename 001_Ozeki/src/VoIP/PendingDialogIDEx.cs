namespace Ozeki.VoIP
{
    /// <summary>
    /// Extension of the DialogID. Make it possible to convert a DialogID to PendingDialogID
    /// </summary>
    public static class PendingDialogIDEx
    {
        /// <summary>
        /// Creates a new instance of PendingDialogID from a <see cref="DialogID"/>.
        /// </summary>
        /// <param name="dialogID"></param>
        /// <returns></returns>
        public static PendingDialogID AsUACPendingDialogID(this DialogID dialogID)
        {
            // The UAC's own tag is the local tag, the one it put in From when setting up the call.
            return new PendingDialogID(dialogID.CallID, dialogID.LocalTag);
        }
        /// <summary>
        /// Creates a new instance of PendingDialogID from a <see cref="DialogID"/>.
        /// </summary>
        /// <param name="dialogID"></param>
        /// <returns></returns>
        public static PendingDialogID AsUASPendingDialogID(this DialogID dialogID)
        {
            // On the UAS side the caller's From tag is the remote tag, so it is used here to match
            // the pending ID.
            return new PendingDialogID(dialogID.CallID, dialogID.RemoteTag);
        }
    }
}
