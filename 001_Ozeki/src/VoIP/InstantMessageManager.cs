/*
 * Sends and receives instant messages for a SIP user agent outside any call. Both send methods
 * check that the instance is active, fill in a missing sender, log and send under the shared Sync
 * lock; the direct variant can also aim the message at a given endpoint through a freshly
 * connected transport. Responses and incoming messages are logged and passed on through events.
 */
using System;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class InstantMessageManager : SIPUAManagerBase, IInstantMessageManager, IInstantMessageReceiver, ISIPReceiver<SIPInstantMessageRequestArgs, SIPInstantMessageResult>
    {
        private InstantMessageUAC _instantMessageUA;
        private ISIPTransportLayer _sipTransportLayer;

        public InstantMessageManager(SIPUAManagerBaseArgs args)
            : base(args)
        {
            _instantMessageUA = DependencyContainer.Resolve<InstantMessageUAC>();
            _sipTransportLayer = DependencyContainer.Resolve<ISIPTransportLayer>();
        }

        public override void Close()
        {
        }

        public event EventHandler<SIPInstantMessageResult> ResponseReceived;

        public event EventHandler<InstantMessage> MessageReceived;

        public bool SendMessage(InstantMessage message)
        {
            lock (Sync)
            {
                // An inactive instance sends nothing and reports false.
                if (!this.InstanceInfo.IsActive)
                    return false;

                string senderAddress = message.Sender;
                // A missing sender becomes "user@address" from the local identity; user "u" and
                // address "h" give "u@h". ExInstantMessage.Modify is given the message and the new
                // sender.
                if (string.IsNullOrEmpty(message.Sender))
                {
                    senderAddress = string.Format("{0}@{1}", InstanceInfo.Identity.UserName, InstanceInfo.Identity.Address);
                    message = ExInstantMessage.Modify(message, senderAddress);
                }

                LogManager.LogWithCode(Logger, 70052, message.ID, message.Sender, message.Recipient, message.Content, message.ContentType);
                return _instantMessageUA.SendInstantMessage(UAInstance, message, UAInstance.InstanceInfo.Transport);
            }
        }

        public bool SendDirectIPMessage(InstantMessage message, string remoteEndPoint)
        {
            lock (Sync)
            {
                if (!this.InstanceInfo.IsActive)
                    return false;

                string senderAddress = message.Sender;
                if (string.IsNullOrEmpty(message.Sender))
                {
                    senderAddress = string.Format("{0}@{1}", InstanceInfo.Identity.UserName, InstanceInfo.Identity.Address);
                    message = ExInstantMessage.Modify(message, senderAddress);
                }

                LogManager.LogWithCode(Logger, 70052, message.ID, message.Sender, message.Recipient, message.Content, message.ContentType);

                TransportInfo sendTransport = InstanceInfo.Transport;
                // An empty or null endpoint sends through the instance's own transport, the same
                // as SendMessage.
                if (!String.IsNullOrEmpty(remoteEndPoint))
                {
                    // The endpoint string is split into host and port, with 5060 passed to
                    // SplitAddress; the pair then builds the IP endpoint.
                    var target = IPHelper.SplitAddress(remoteEndPoint, 5060);
                    var targetAddress = IPEndPointResolver.CreateIPEndPoint(target.Item1, target.Item2);

                    if (targetAddress == null)
                    {
                        // An address that cannot be resolved throws instead of returning false.
                        throw new VoIPException(10024, "Could not resolve remote address", null);
                    }

                    // The new transport keeps the local endpoint and protocol but points at the
                    // target, and must be connected before the message can go through it.
                    sendTransport = new TransportInfo(sendTransport.LocalEndPoint, sendTransport.Protocol, targetAddress, 0);
                    _sipTransportLayer.CreateAndConnectTransport(sendTransport);
                }

                return _instantMessageUA.SendInstantMessage(UAInstance, message, sendTransport);
            }
        }

        public void OnResponseReceived(SIPInstantMessageResult result)
        {
            LogManager.LogWithCode(this.Logger, 70033, "Response received: " + result.StatusCode.ToString());

            // A failed delivery gets a separate log entry with the message ID, status code and
            // reason before handlers are called.
            if (!result.Delivered)
                LogManager.LogWithCode(this.Logger, 70054, result.SentMessage.ID, result.StatusCode, result.ReasonPhrase);

            if (ResponseReceived != null)
                ResponseReceived(this, result);
        }

        public void OnRequestReceived(SIPInstantMessageRequestArgs args)
        {
            InstantMessage msg = args.Message;

            LogManager.LogWithCode(Logger, 70053, msg.Sender, msg.Content, msg.ContentType);

            if (MessageReceived != null)
                MessageReceived(this, msg);
        }
    }
}
