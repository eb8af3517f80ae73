/*
 * Sends and receives instant messages inside an established call dialog. Outgoing messages reuse
 * the call's dialog ID and transport. Responses and incoming messages are logged, then passed on
 * through ResponseReceived and MessageReceived; an undelivered response also gets a failure log
 * entry.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Common;

    internal class InDialogInstantMessageManager : BaseCallManager, IInDialogInstantMessageManager, IInstantMessageReceiver, ISIPReceiver<SIPInstantMessageRequestArgs, SIPInstantMessageResult>
    {
        private IInstantMessageSenderUA _messageSender;

        public InDialogInstantMessageManager(IInternalSIPCall args)
            : base(args)
        {
            _messageSender = args.DependencyContainer.Resolve<IInstantMessageSenderUA>();
        }

        public event EventHandler<SIPInstantMessageResult> ResponseReceived;

        public event EventHandler<InstantMessage> MessageReceived;

        public bool SendMessage(InstantMessage message)
        {
            // Only content and content type are sent; the dialog supplies sender and recipient.
            return _messageSender.SendInstantMessage(Call.BasicInfo.Owner, Call.DialogID, Call.BasicInfo.TransportInfo, message.Content, message.ContentType);
        }

        public void OnResponseReceived(SIPInstantMessageResult result)
        {
            LogManager.LogWithCode(this.Call.Logger, 70033, "Response received: " + result.StatusCode.ToString());

            if (!result.Delivered)
                LogManager.LogWithCode(this.Call.Logger, 70054, result.SentMessage.ID, result.StatusCode, result.ReasonPhrase);

            if (ResponseReceived != null)
                ResponseReceived(this, result);
        }

        public void OnRequestReceived(SIPInstantMessageRequestArgs args)
        {
            InstantMessage msg = args.Message;

            LogManager.LogWithCode(Call.Logger, 70053, msg.Sender, msg.Content, msg.ContentType);

            if (MessageReceived != null)
                MessageReceived(this, msg);
        }
    }
}
