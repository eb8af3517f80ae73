namespace Ozeki.VoIP
{
    /// <summary>
    /// Class that represents DialogIDs.
    /// Contains UACDialogID, UASDialogID, PendingDialogID
    /// </summary>
    public class DialogIDs
    {
        /// <summary>
        /// UACDialogID
        /// </summary>
        public DialogID UACDialogID { get; private set; }
        /// <summary>
        /// UASDialogID
        /// </summary>
        public DialogID UASDialogID { get; private set; }
        /// <summary>
        /// PendingDialogID
        /// </summary>
        public PendingDialogID PendingDialogID { get; private set; }

        /// <summary>
        /// DialogIDs constructor
        /// </summary>
        /// <param name="uacDialogID"></param>
        /// <param name="uasDialogID"></param>
        /// <param name="pDialogID"></param>
        public DialogIDs(DialogID uacDialogID, DialogID uasDialogID, PendingDialogID pDialogID)
        {
            UACDialogID = uacDialogID;
            UASDialogID = uasDialogID;
            PendingDialogID = pDialogID;
        }

        /// <summary>
        /// Creates a DialogIDs instance from SIP message.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>instance of <see cref="DialogIDs"/></returns>
        public static DialogIDs CreateFromSIPMessage(SIPMessage msg)
        {
            // All three IDs are taken from the same message. The UAC and UAS IDs are null when a
            // To or From tag is missing, and the pending ID is null when the From tag is missing.
            var uacDialogID = DialogID.UACCalculateFromSIPMessage(msg);
            var uasDialogID = DialogID.UASCalculateFromSIPMessage(msg);
            var pendingDialogID = PendingDialogID.CalculateFromSIPMessage(msg);
            return new DialogIDs(uacDialogID, uasDialogID, pendingDialogID);
        }
    }
}
