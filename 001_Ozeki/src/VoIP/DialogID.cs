namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents the identification of the SIPDialog.
    /// Contains calculated dialog and transaction id's from SIP messages
    /// </summary>
    public class DialogID
    {
        /// <summary>
        /// The callID of message. <see cref="SIPMessage.CallID"/>
        /// </summary>
        public string CallID { get; private set; }
        /// <summary>
        /// First tag for transaction id calculation
        /// </summary>
        public string RemoteTag { get; private set; }
        /// <summary>
        /// Second tag for transaction if calculation
        /// </summary>
        public string LocalTag { get; private set; }
        /// <summary>
        /// DialogID constructor
        /// </summary>
        /// <param name="callID"></param>
        /// <param name="remoteTag"></param>
        /// <param name="localTag"></param>
        public DialogID(string callID, string remoteTag, string localTag)
        {
            CallID = callID;
            RemoteTag = remoteTag;
            LocalTag = localTag;
        }
        /// <summary>
        /// Returns true if dialogid1 != dialogid2
        /// </summary>
        public static bool operator !=(DialogID dialogID1, DialogID dialogID2)
        {
            return !(dialogID1 == dialogID2);
        }

        /// <summary>
        /// Returns true if dialogid1 == dialogid2
        /// </summary>
        public static bool operator ==(DialogID dialogID1, DialogID dialogID2)
        {
            // Both sides are cast to object so the null check does not call this operator again.
            if ((object)dialogID1 == null)
                return ((object)dialogID2 == null);
            return dialogID1.Equals((object)dialogID2);
        }
        /// <summary>
        /// Returns true if the dialog ids are equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is DialogID))
                return false;
            DialogID id = (DialogID)obj;
            // The equality is not symmetric. It needs this ID to have both tags set, and matches
            // when the other ID has the same two tags, in either order. That lets a UAC view
            // and a UAS view of the same dialog compare equal.
            if (!CallID.Equals(id.CallID)) return false;
            if (LocalTag != null && RemoteTag != null)
            {
                if ((id.LocalTag != null && LocalTag.Equals(id.LocalTag) && RemoteTag.Equals(id.RemoteTag)) ||
                    (id.RemoteTag != null && LocalTag.Equals(id.RemoteTag) && RemoteTag.Equals(id.LocalTag))) return true;
            }
            return false;
        }
        /// <summary>
        /// The correct hash of DialogID
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hashCode = 0;
            // The local and remote tags are weighted equally in the hash. So (c, a, b) and (c,
            // b, a) hash alike, as Equals says they match, and a hashed lookup finds
            // them.
            if (CallID != null) hashCode += CallID.GetHashCode();

            // The +1 makes an empty-string tag different from a null one. For example, a tag with
            // hash 0 adds 2 here, and a missing tag adds 0.
            if (LocalTag != null) hashCode += 2 * (LocalTag.GetHashCode() + 1);
            if (RemoteTag != null) hashCode += 2 * (RemoteTag.GetHashCode() + 1);
            return hashCode;
        }
        /// <summary>
        /// Returns a clone of the dialogid as an object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new DialogID(CallID, RemoteTag, LocalTag);
        }
        /// <summary>
        /// Returns the (callid;local_tag;remote_tag)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "(" + CallID + ";" + LocalTag + ";" + RemoteTag + ")";
        }

        /// <summary>
        /// Calculates a dialog id from a SIP message in the context of UAC
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static DialogID UACCalculateFromSIPMessage(SIPMessage msg)
        {
            if ((msg.To.TagParam != null) && (msg.From.TagParam != null))
            {
                // Seen from the UAC, the To tag is the remote side and the From tag is the local
                // side.
                return new DialogID(msg.CallID.Value, msg.To.TagParam.Tag, msg.From.TagParam.Tag);
            }
            return null;
        }
        /// <summary>
        /// Calculates a dialog id from a SIP message in the context of UAS
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static DialogID UASCalculateFromSIPMessage(SIPMessage msg)
        {
            if ((msg.To.TagParam != null) && (msg.From.TagParam != null))
            {
                // Seen from the UAS, the roles are swapped: From is remote and To is local.
                return new DialogID(msg.CallID.Value, msg.From.TagParam.Tag, msg.To.TagParam.Tag);
            }
            return null;
        }

    }
}
