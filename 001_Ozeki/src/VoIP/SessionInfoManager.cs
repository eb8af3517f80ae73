using System;
namespace Ozeki.VoIP
{
    /// <summary>
    /// Session side of the INFO pair: requests and responses sent from here go straight to the
    /// receiver, and requests delivered here raise InfoReceived.
    /// </summary>
    public class SessionInfoManager : IInfoManager, IInfoReceiver, ISIPReceiver<InfoRequestArgs, SIPInfoResponse>
    {
        private IInfoReceiver _receiver;

        public SessionInfoManager(IInfoReceiver receiver)
        {
            _receiver = receiver;
        }

        /// <summary>
        /// This event is raised when SIP INFO response is received
        /// </summary>
        public event EventHandler<SIPInfoResponse> ResponseReceived;

        /// <summary>
        /// This event is raised when the SIP INFO is received over the network
        /// </summary>
        public event EventHandler<InfoRequestArgs> InfoReceived;

        /// <summary>
        /// Sends SIP INFO command
        /// </summary>
        /// <param name="args">Info request</param>
        /// <returns>True if SIP INFO command is sent successfully, false otherwise</returns>
        public bool SendInfo(InfoRequestArgs args)
        {
            // After Close the receiver is null, so SendInfo and SendResponse then throw
            // NullReferenceException.
            _receiver.OnRequestReceived(args);
            return true;
        }

        public void SendResponse(SIPInfoResponse args)
        {
            _receiver.OnResponseReceived(args);
        }

        public void OnRequestReceived(InfoRequestArgs args)
        {
            var handler = InfoReceived;
            if (handler != null)
                handler(this, args);
        }

        public void OnResponseReceived(SIPInfoResponse args)
        {
        }

        public void Close()
        {
            _receiver = null;
        }
    }
}
