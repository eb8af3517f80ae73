/*
 * Describes an outgoing INVITE for a user: owner ID, dial info, CSeq, Call-ID, media description
 * and the other party's info. CallerID and Dialed are read-only views onto DialInfo, so they
 * follow any change to DialInfo's addresses.
 */
namespace Ozeki.VoIP
{
    using System;


    using Ozeki.Media;

    public class InviteArgs : EventArgs
    {
        /// <summary>
        /// The OwnerID for the object argument received in Invite method.
        /// </summary>
        public string UserID
        {
            get;
            private set;
        }

        public InternalDialInfo DialInfo
        {
            get;
            set;
        }

        public SIPAddress CallerID
        {
            get
            {
                // DialInfo is created in the constructor; if it is later set to null, this getter
                // throws.
                return DialInfo.SIPCallerID;
            }
        }

        public SIPAddress Dialed
        {
            get
            {
                return DialInfo.SIPDialed;
            }
        }

        public int CSeq
        {
            get;
            set;
        }

        public string CallID
        {
            get;
            set;
        }

        public MediaDescription MediaDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Invitation info about the other party.
        /// </summary>
        public UserSIPInfo OtherPartySIPInfo
        {
            get;
            set;
        }

        public InviteArgs(string ownerID)
        {
            UserID = ownerID;
            DialInfo = new InternalDialInfo();
        }

        /// <summary>
        /// DialInfo gets a new instance from its own Clone, and the media description goes through
        /// MediaDescriptionEx.Clone. OtherPartySIPInfo is the same object reference in both
        /// instances.
        /// </summary>
        public InviteArgs Clone()
        {
            return new InviteArgs(UserID)
            {
                DialInfo = DialInfo.Clone(),
                CSeq = CSeq,
                CallID = CallID,
                MediaDescription = MediaDescriptionEx.Clone(MediaDescription),
                OtherPartySIPInfo = OtherPartySIPInfo
            };
        }
    }

}
