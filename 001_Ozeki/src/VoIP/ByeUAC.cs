using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Encapsulates a Bye request property
    /// </summary>
    public class ByeRequestArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a given reason why the Bye request has been generated.
        /// </summary>
        public String Reason { get; set; }
    }

    /// <summary>
    /// Encapsulates a Bye response property
    /// </summary>
    public class ByeResponseArgs : SIPResponseArgs
    {
    }

    /// <summary>
    /// UAC part of the call manager, handles sending BYE messages
    /// </summary>
    public class ByeUAC : IUACExtension, IByeSenderUA
    {
        private MessageFactory _messageFactory;
        private CallHelper _callHelper;
        private UAInstanceContainer _uaContainer;
        private ILog _logger;

        /// <summary>
        /// Creates new instance of ByeUAC
        /// </summary>
        /// <param name="container">DependencyContainer used to resolve components</param>
        public ByeUAC(DependencyContainer container)
        {
            this._messageFactory = container.Resolve<MessageFactory>();
            this._callHelper = container.Resolve<CallHelper>();
            this._uaContainer = container.Resolve<UAInstanceContainer>();
            this._logger = LogManager.GetLogger("SIP.UserAgentLayer.CallManager");
        }

        /// <summary>
        /// Reference to the user agent
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Checks if can handle the response
        /// </summary>
        /// <param name="resp">Response</param>
        /// <returns>True if can be handled, false if not</returns>
        public bool CanHandleResponse(Response resp)
        {
            // Only BYE responses are accepted; other methods pass to other extensions.
            if (!SIPMessageUtils.IsResponse(resp, MethodType.Bye))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the response
        /// </summary>
        /// <param name="resp">Response</param>
        public void HandleResponse(Response resp)
        {
            IBaseSIPCall sipCall = this._callHelper.GetCall(resp);
            if (sipCall == null)
            {
                return;
            }

            if (resp.StatusLine.StatusCode == 200)
            {
                // A 200 ends the call right away, and the BYE receiver is not notified of success.
                this._callHelper.RemoveCall(sipCall);
                return;
            }

            var byeReceiver = sipCall.GetManager<IByeReceiver>();
            if (byeReceiver == null)
            {
                return;
            }

            var args = new ByeResponseArgs();
            byeReceiver.OnResponseReceived(args);
        }

        /// <summary>
        /// Can be used to send a BYE request.
        /// </summary>
        /// <param name="owner">The user agent instance that will be connected to the transaction.</param>
        /// <param name="dialogID">The dialog id of the call.</param>
        /// <param name="callDetails">Sip call transport</param>
        /// <param name="args">Reason of the request</param>
        public bool SendBye(IUserAgentInstance owner, DialogID dialogID, SIPCallBasicInfo callDetails, ByeRequestArgs args)
        {
            ISIPDialog dialog = this._callHelper.GetDialog(dialogID);
            if (dialog == null)
            {
                // Without a dialog no BYE can be built; false tells the caller nothing was sent.
                LogManager.LogWithCode(this._logger, 31502, "Cannot find dialog for outgoing BYE: {0}", dialogID);
                return false;
            }
            Request bye = this._messageFactory.GenerateMidDialogRequest(dialog, Method.CreateMethod(MethodType.Bye), callDetails.TransportInfo);
            // The owner is linked to the BYE transaction before sending, so responses and auth
            // challenges can find it.
            this._uaContainer.AddByTransaction<IUserAgentInstance>(bye, owner);
            this.UserAgent.TransmitMessage(bye);

            return true;
        }
    }
}
