using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// UAC part of the call manager, handles sending ACK requests
    /// </summary>
    public class AckUAC : IUACExtension, IAckSenderUA
    {
        private MessageFactory _messageFactory;
        private CallHelper _callHelper;

        /// <summary>
        /// Creates new instance of UAC
        /// </summary>
        /// <param name="container"><see cref="DependencyContainer"/> resolver</param>
        public AckUAC(DependencyContainer container)
        {
            this._messageFactory = container.Resolve<MessageFactory>();
            this._callHelper = container.Resolve<CallHelper>();
        }

        /// <summary>
        /// User agent
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Unused method
        /// </summary>
        public bool CanHandleResponse(Response resp)
        {
            // Always false, so this extension never receives responses; it only sends ACKs.
            return false;
        }

        /// <summary>
        /// Unused method
        /// </summary>
        public void HandleResponse(Response resp)
        {
        }

        /// <summary>
        /// Sends ACK request to provided dialid
        /// </summary>
        /// <param name="invite">Invite request</param>
        /// <param name="dialogID">Dialog Id</param>
        /// <param name="answer">Media description to send in the ACK, or null</param>
        /// <returns>ACK request</returns>
        public Request SendACK(Request invite, DialogID dialogID, MediaDescription answer)
        {
            ISIPDialog dialog = _callHelper.GetDialog(dialogID);

            if (dialog == null)
            {
                // With no dialog, no ACK can be built, and null tells the caller that nothing was
                // sent.
                return null;
            }

            SDPMessage sdp = null;
            if (answer != null)
            {
                sdp = _callHelper.CreateSDP(answer);
            }

            // The ACK carries SDP only when an answer was given, i.e. when the media description
            // is delivered in the ACK.
            Request ack = this._messageFactory.CreateACKFor2xxResponse(dialog, invite, sdp);
            this.UserAgent.TransmitMessage(ack);

            return ack;
        }
    }
}
