/*
 * Sends INVITEs, re-INVITEs and responses to received INVITEs. It also turns responses to this
 * side's INVITEs into InviteResponseArgs for the call's IInviteReceiver. SendInvite registers the
 * call as pending under its PendingDialogID and records the owner by transaction before
 * transmitting. HandleResponse later finds the call through CallHelper, moves it to the active
 * calls when the response yields a dialog ID, and removes it when the response ends the call.
 * SendResponse answers the last INVITE received on a call, and UserAgent must be set before any
 * send.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Linq;

    using Ozeki.Common;
    using Ozeki.Media;

    //Processing INVITE Response (RFC 3261, Section 13.2.2, page 225++)
    public class InviteUAC : IUACExtension, IInviteSenderUA
    {
        private MessageFactory _messageFactory;
        private CallHelper _callHelper;
        private IIDFactory _idFactory;
        private SIPCallContainer _callContainer;
        private UAInstanceContainer _uaContainer;


        public InviteUAC(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _callHelper = container.Resolve<CallHelper>();
            _idFactory = container.Resolve<IIDFactory>();
            _callContainer = container.Resolve<SIPCallContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
        }

        public IUserAgentLayer UserAgent
        {
            get;
            set;
        }

        public bool CanHandleResponse(Response resp)
        {
            if (!SIPMessageUtils.IsResponse(resp, MethodType.Invite))
                return false;

            return true;
        }


        /// <summary>
        /// key parts of Dialog(Call-ID, local tag, remote tag) are set only here
        /// (at the remote endpoint side)
        /// </summary>
        /// <param name="resp"></param>
        public void HandleResponse(Response resp)
        {
            // The dialog ID is computed before the call lookup. When it comes back null the call
            // is not moved to the active calls.
            DialogID dialogID = DialogID.UACCalculateFromSIPMessage(resp);
            IBaseSIPCall call = _callHelper.GetCall(resp);

            if (call == null)
            {
                return;
            }

            // The args copy the status, Call-ID, CSeq, optional headers and first Contact from the
            // response, plus the call's basic info.
            InviteResponseArgs args = new InviteResponseArgs(call.BasicInfo.Owner.InstanceInfo.Identity.UserName);

            args.StatusCode = resp.StatusLine.StatusCode;
            args.ReasonPhrase = resp.StatusLine.ReasonPhrase;
            args.MediaDescription = _callHelper.GetMediaDescription(resp);
            args.CallID = resp.CallID.Value;
            args.CSeq = resp.CSeq.Value;
            args.Details = CallOptionalHeaders.FromSIPMessage(resp);
            args.Contact = resp.GetContacts().FirstOrDefault();
            args.UserSIPInfo = new UserSIPInfo()
            {
                Info = call.BasicInfo
            };
            args.IsMidDialogResponse = _callHelper.IsMidDialogResponse(resp);

            if (dialogID != null)
            {
                //Saving dialog information
                _callContainer.MoveToActiveCall(dialogID);
            }

            //There is something going wrong (3xx - 6xx), so we destroy the call.
            if (args.IsTerminateCallResponse())
            {
                // A terminating response removes the call first, yet the receiver below is still
                // notified and so sees the final status.
                _callHelper.RemoveCall(call);
            }

            IInviteReceiver recv = call.GetManager<IInviteReceiver>();
            if (recv == null)
            {
                return;
            }

            recv.OnResponseReceived(args);
        }

        /// <summary>
        /// initial or preliminary INVITE, outside an existing dialog.
        /// 
        /// according to RFC3261, the following are required / not RECOMMENDED in the INITIAL-INVITE:
        /// - Route header
        /// - Record-Route
        /// - offer in INVITE
        /// - Contact required (its values )
        /// 
        /// </summary>
        public Request SendInvite(IBaseSIPCall call, InviteHeaders args)
        {
            // The From tag is the call's pending dialog tag, and each INVITE gets a fresh branch
            // from the ID factory. No SDP is attached when MediaDescription is null.
            Request invReq = _messageFactory.GenerateRequest(Method.CreateMethod(MethodType.Invite), args.RequestURI.AsAddrSpec(), call.BasicInfo.CallID,
                _idFactory.CreateBranch(), args.CSeq, args.From, call.PendingDialogID.Tag, args.To,
                args.Contact, call.BasicInfo.TransportInfo, null);

            if (args.MediaDescription != null)
            {
                SDPMessage sdp = _callHelper.CreateSDP(args.MediaDescription);
                _messageFactory.AttachSessionDescription(invReq, sdp);
            }

            args.OptionalHeaders.AddToSIPMessage(invReq);
            args.ExtensionHeaders.AddToSIPMessage(invReq);

            // Both registrations happen before transmission, so the pending call and the
            // transaction's owner are already recorded when a response comes back.
            _callContainer.AddPendingCall(call.PendingDialogID, call);

            _uaContainer.AddByTransaction(invReq, call.BasicInfo.Owner);

            UserAgent.TransmitMessage(invReq);
            return invReq;
        }

        public Request SendReInvite(IBaseSIPCall call, InviteHeaders args)
        {
            // With no dialog for the call, null is returned and nothing is sent. Unlike
            // SendInvite, a re-INVITE does not register the call as pending again.
            ISIPDialog dialog = _callHelper.GetDialog(call);
            if (dialog == null)
                return null;

            Request reqInvite = _messageFactory.GenerateMidDialogRequest(dialog, Method.CreateMethod(MethodType.Invite), call.BasicInfo.TransportInfo);

            //A current session is being modified.
            //The mediaDescription can be set to a new value or left null - both cases means modification.
            SDPMessage sdp = _callHelper.CreateSDP(args.MediaDescription);
            _messageFactory.AttachSessionDescription(reqInvite, sdp);

            _uaContainer.AddByTransaction(reqInvite, call.BasicInfo.Owner);

            UserAgent.TransmitMessage(reqInvite);

            return reqInvite;
        }

        public void SendSIPMessage(SIPMessage message)
        {
            UserAgent.TransmitMessage(message);
        }

        //UAS behavior at the called party (RFC 3261, Section 8.2) - called often UAC -
        public Response SendResponse(IBaseSIPCall call, InviteResponseArgs args)
        {
            // Only the most recent INVITE from the remote side is answered. A null result here,
            // from a missing dialog, or from the factory below means nothing was sent.
            Request invite = _callHelper.GetLastRemoteInvite(call);
            if (invite == null)
            {
                return null;
            }

            Response resp;

            // A mid-dialog INVITE is answered with the dialog's ID and contact address; an initial
            // one goes through CreateInitialResponse.
            if (SIPMessageUtils.IsMidDialogRequest(invite))
            {
                ISIPDialog dialog = _callHelper.GetDialog(call);
                if (dialog == null)
                {
                    return null;
                }

                resp = _messageFactory.GenerateResponse(invite, args.StatusCode, args.ReasonPhrase,
                    dialog.DialogID, dialog.ContactAddress);
            }
            else
            {
                resp = CreateInitialResponse(call.DialogID, invite, args);
            }
            if (resp == null)
                return null;

            //Append sdp for final response
            if (args.MediaDescription != null)
            {
                SDPMessage sdp = _callHelper.CreateSDP(args.MediaDescription);
                _messageFactory.AttachSessionDescription(resp, sdp);
            }

            // A status of 300 or above removes the call before the response is transmitted.
            if (args.StatusCode >= 300)
            {
                _callHelper.RemoveCall(call);
            }

            UserAgent.TransmitMessage(resp);

            return resp;
        }

        /// <summary>
        /// The call's DialogID supplies the local tag for each response to the initial INVITE.
        /// Contact is included only below 400: a 180, 200 or 302 carries args.Contact, while a 486
        /// has none.
        /// </summary>
        private Response CreateInitialResponse(DialogID dialogID, Request invite, InviteResponseArgs args)
        {
            String LocalTag = dialogID.LocalTag;

            //For provisional and successful responses, setting contacts
            SIPAddress respContact = null;
            if (args.StatusCode < 400)
            {
                respContact = args.Contact;
            }

            return _messageFactory.GenerateResponse(invite, args.StatusCode, args.ReasonPhrase, false, LocalTag,respContact);
        }
    }

}
