/*
 * Handles in-dialog instant messages on the call's side, paired with a SessionMessageManager that
 * it creates with itself as receiver. SendMessage logs the message and delivers it to the session
 * as an incoming request, where the session raises it as its own MessageReceived. Messages the
 * session sends arrive at OnRequestReceived and are raised as MessageReceived here. Responses are
 * raised as ResponseReceived, and failed ones are logged first.
 */
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    internal class LocalMessageManager : BaseLocalCallManager, IInDialogInstantMessageManager, IInstantMessageReceiver
    {
        public SessionMessageManager Session { get; private set; }

        public LocalMessageManager(IInternalLocalCall call) : base(call)
        {
            Session = new SessionMessageManager(this);
        }

        public event EventHandler<SIPInstantMessageResult> ResponseReceived;

        public event EventHandler<InstantMessage> MessageReceived;

        public bool SendMessage(InstantMessage message)
        {
            LogManager.LogWithCode(Call.Logger, 70013, message.Content, message.ContentType);
            SIPInstantMessageRequestArgs args = new SIPInstantMessageRequestArgs();
            args.Message = message;
            Session.OnRequestReceived(args);
            // Returns true straight away. The outcome of delivery is reported later through
            // ResponseReceived.
            return true;
        }

        public void OnRequestReceived(SIPInstantMessageRequestArgs args)
        {
            LogManager.LogWithCode(Call.Logger, 70028, args.Message.Content, args.Message.ContentType);
            MessageReceived?.Invoke(this, args.Message);
        }

        public void OnResponseReceived(SIPInstantMessageResult args)
        {
            if(!args.IsSuccessful())
            {
                LogManager.LogWithCode(Call.Logger, 70029, args.SentMessage.ID, args.StatusCode, args.ReasonPhrase);
            }
            ResponseReceived?.Invoke(this, args);
        }
    }
}
