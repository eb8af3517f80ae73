/*
 * The session side of in-dialog messaging, paired with a receiver such as the call-side
 * LocalMessageManager. SendMessage delivers a message to the receiver as an incoming request.
 * Requests and responses passed into this object are raised as its MessageReceived and
 * ResponseReceived events.
 */
using System;

namespace Ozeki.VoIP
{
    public class SessionMessageManager : IInDialogInstantMessageManager
    {
        private IInstantMessageReceiver _receiver;
        public SessionMessageManager(IInstantMessageReceiver receiver)
        {
            _receiver = receiver;
        }

        public event EventHandler<SIPInstantMessageResult> ResponseReceived;

        public event EventHandler<InstantMessage> MessageReceived;

        public bool SendMessage(InstantMessage message)
        {
            SIPInstantMessageRequestArgs args = new SIPInstantMessageRequestArgs();
            args.Message = message;
            _receiver.OnRequestReceived(args);
            // Returns true without waiting for any response.
            return true;
        }

        public void OnRequestReceived(SIPInstantMessageRequestArgs args)
        {
            MessageReceived?.Invoke(this, args.Message);
        }

        public void OnResponseReceived(SIPInstantMessageResult args)
        {
            ResponseReceived?.Invoke(this, args);
        }
    }
}
