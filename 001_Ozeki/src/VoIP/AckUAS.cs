using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// UAS part of the call manager, handles ACK requests
    /// </summary>
    public class AckUAS : IUASExtension
    {
        CallHelper _callHelper;

        /// <summary>
        /// Creates new instance of UAS
        /// </summary>
        /// <param name="container">dependency container, used to resove needed components</param>
        public AckUAS(DependencyContainer container)
        {
            this._callHelper = container.Resolve<CallHelper>();
        }

        /// <summary>
        /// User agent
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Checks if ACK can be handled
        /// </summary>
        /// <param name="req">Request</param>
        /// <returns>True if can be handled, false if not</returns>
        public bool CanHandleRequest(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, MethodType.Ack))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the ACK request
        /// </summary>
        /// <param name="req">Request</param>
        public void HandleRequest(Request req)
        {
            // An ACK that matches no call is silently ignored; ACK gets no response.
            IBaseSIPCall sipCall = this._callHelper.GetCall(req);
            if (sipCall == null)
            {
                return;
            }

            var args = new AckArgs();
            args.CallID = req.CallID.Value;
            args.CSeq = req.CSeq.Value;
            args.Details = CallOptionalHeaders.FromSIPMessage(req);

            // Media is read only when a body is present; otherwise MediaDescription stays null.
            if (req.SDP != null)
            {
                args.MediaDescription = this._callHelper.GetMediaDescription(req);
            }

            var ackReceiver = sipCall.GetManager<IAckReceiver>();
            // Calls without an IAckReceiver manager ignore ACKs.
            if (ackReceiver == null)
            {
                return;
            }

            ackReceiver.OnAckReceived(args);
        }
    }
}
