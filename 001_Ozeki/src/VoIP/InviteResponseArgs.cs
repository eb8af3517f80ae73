/*
 * Describes the answer to an INVITE: status, media, contact, optional headers and whether it
 * belongs to an existing dialog. IsTerminateCallResponse uses these to decide whether the call
 * ends.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;


    using Ozeki.Media;

    public class InviteResponseArgs : SIPResponseArgs
    {
        public string UserID
        {
            get;
            set;
        }

        public MediaDescription MediaDescription
        {
            get;
            set;
        }

        public SIPAddress Contact
        {
            get;
            set;
        }

        public bool IsMidDialogResponse
        {
            get;
            set;
        }

        public UserSIPInfo UserSIPInfo
        {
            get;
            set;
        }

        public CallOptionalHeaders Details
        {
            get;
            set;
        }

        public List<IResponseSIPHeader> AdditionalHeaders
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructors chain down to the one taking only userID, so Details is always a new
        /// CallOptionalHeaders. This overload leaves UserID null.
        /// </summary>
        public InviteResponseArgs(int responseCode)
            : this(null, responseCode)
        {

        }

        public InviteResponseArgs(string userID)
        {
            UserID = userID;
            Details = new CallOptionalHeaders();
        }


        public InviteResponseArgs(string userID, ResponseCodes responseCode, MediaDescription mediaDescription = null)
            : this(userID, (int)responseCode)
        {
            this.MediaDescription = mediaDescription;
        }

        public InviteResponseArgs(string userID, int responseCode)
            : this(userID)
        {
            StatusCode = responseCode;
        }

        /// <summary>
        /// Mid-dialog responses are judged by ResponseCodeHelper. For all others, a status of 300
        /// or above ends the call: 180 or 200 gives false, while 302 or 486 gives true.
        /// </summary>
        public bool IsTerminateCallResponse()
        {
            if (IsMidDialogResponse)
                return ResponseCodeHelper.IsMidDialogTerminateResponse(StatusCode);

            if (StatusCode < 300)
                return false;

            return true;
        }
    }

}
