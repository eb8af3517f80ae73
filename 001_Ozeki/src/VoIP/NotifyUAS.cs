/*
 * Answers incoming NOTIFY requests on the subscriber side. It derives a dialog ID, event id and
 * event type from the request and uses them as the key to find an established subscription, or
 * else looks up one still awaiting its initial SUBSCRIBE response. It then replies, passes the
 * body to the subscription, and sets the subscription's state from the Subscription-State header.
 * A 200 OK goes out before the body is handed over and before the state changes. UserAgent must be
 * set before HandleRequest runs, since every reply is sent through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Server side of the Notify plugin.
    /// </summary>
    public class NotifyUAS : IUASExtension
    {
        /// <summary>
        /// Builds every response this class sends.
        /// </summary>
        private MessageFactory _messageFactory;
        /// <summary>
        /// Shared store, searched by full subscription ID and by pending dialog ID.
        /// </summary>
        private SubscriptionContainer _subscriptionContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyUAS"/> class.
        /// </summary>
        /// <param name="container">The object that can provide the dependencies of the class.</param>
        public NotifyUAS(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _subscriptionContainer = container.Resolve<SubscriptionContainer>();
        }

        /// <summary>
        /// Gets or sets the <see cref="IUserAgentLayer"/> object of the plugin.
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Determines if the plugin should handle a request.
        /// </summary>
        /// <param name="req">The request that should be checked.</param>
        /// <returns>true if the plugin can handle the request.</returns>
        public bool CanHandleRequest(Request req)
        {
            // Only NOTIFY requests reach HandleRequest.
            return SIPMessageUtils.IsRequest(req, SIPMethod.NOTIFY);
        }

        /// <summary>
        /// Handles a request.
        /// </summary>
        /// <param name="req">The request to handle.</param>
        public void HandleRequest(Request req)
        {
            // When no dialog ID can be calculated, the request still gets a 200 OK with a fresh To
            // tag, but no subscription is looked up or changed.
            var dialogID = DialogID.UASCalculateFromSIPMessage(req);
            if (dialogID == null)
            {
                Response notExistsResponse = _messageFactory.GenerateResponse(req, SIPStatusCode.OK, newToTag: true);
                UserAgent.TransmitMessage(notExistsResponse);
                return;
            }
            // Together with the dialog ID and event type, this forms the three-part SubscriptionID
            // key.
            int eventId = EventIDEx.GetEventID(req);
            var eventType = EventIDEx.GetEventType(req);

            // A NOTIFY without an event type is dropped with no response at all.
            if (eventType == null)
                return;

            var subscritionID = new SubscriptionID(dialogID, eventId, eventType);

            //Try to find subscription
            Subscription subscription = _subscriptionContainer.GetSubscription(subscritionID);
            if (subscription == null)
            {
                //Maybe this is an intial NOTIFY request
                var pendingDialogID = new PendingDialogID(req.CallID.Value, req.To.TagParam.Value);
                // Fallback for a NOTIFY that arrives while its subscription is still in the
                // initial phase: the key is the call ID plus the request's To tag.
                subscription = _subscriptionContainer.GetInitial(pendingDialogID);
                if (subscription == null)
                {
                    // Neither lookup succeeded, so the request is answered with 481 and the given
                    // reason phrase.
                    Response notExistsResponse = _messageFactory.GenerateResponse(req, SIPStatusCode.CallTransactionDoesNotExist, "Subscription does not exist", dialogID);
                    UserAgent.TransmitMessage(notExistsResponse);
                    return;
                }
            }

            // The stored type is lowercased before comparing, and a mismatch is answered with 489
            // Bad Event.
            if (subscription.EventType.ToLower() != eventType)
            {
                Response badEventResponse = _messageFactory.GenerateResponse(req, SIPStatusCode.BadEvent, dialogID);
                UserAgent.TransmitMessage(badEventResponse);
                return;
            }
            
            // Without this header the state cannot be updated, so the request is answered with
            // 481.
            SubscriptionStateHeader subscriptionState = req.GetAbstractExtensionHeader("Subscription-State") as SubscriptionStateHeader;
            if (subscriptionState == null)
            {
                Response badRequest = _messageFactory.GenerateResponse(req, SIPStatusCode.CallTransactionDoesNotExist, "Subscription-State header does not exist", dialogID);
                UserAgent.TransmitMessage(badRequest);
                return;
            }
            // A value of 0 is treated below as "no value", and the stored expiry is kept.
            int expires = req.GetSubscriptionExpires();
            Response okResp = _messageFactory.GenerateResponse(req, SIPStatusCode.OK, dialogID);

            // The OK is sent before content handling and the state change, so those steps do not
            // affect the reply.
            UserAgent.TransmitMessage(okResp);

            // The body is handed over before the state switch below, so even a terminating NOTIFY
            // delivers its content first.
            ProcessNotifyContent(req, subscription);

            // Values are matched exactly, and "init" is treated like "active". Any other value
            // leaves the state unchanged after the 200 OK.
            switch (subscriptionState.SubstateValue)
            {
                case "init":
                case "active":
                    if (expires != 0)
                        subscription.SetExpires(expires);
                    subscription.SetState(SubscriptionState.Active);
                    return;
                
                case "pending":
                    if (expires != 0)
                        subscription.SetExpires(expires);
                    subscription.SetState(SubscriptionState.Pending);
                    return;

                case "terminated":
                    TerminationReason? reason = null;
                    // The reason parameter is optional. A missing or unrecognised reason leaves
                    // the reason null.
                    var reasonParam = subscriptionState.SubExpParams.FirstOrDefault(param => param.Type == SubExpParamType.Reason);
                    if (reasonParam != null)
                    {
                        // Matching ignores case, so "Timeout" becomes TerminationReason.Timeout.
                        switch (reasonParam.Value.ToLower())
                        {
                            case "deactivated":
                                reason = TerminationReason.Deactivated;
                                break;
                            case "probation":
                                reason = TerminationReason.Probation;
                                break;
                            case "rejected":
                                reason = TerminationReason.Rejected;
                                break;
                            case "timeout":
                                reason = TerminationReason.Timeout;
                                break;
                            case "giveup":
                                reason = TerminationReason.GiveUp;
                                break;
                            case "noresource":
                                reason = TerminationReason.NoResource;
                                break;
                        }
                    }
                    subscription.SetState(SubscriptionState.Terminated, reason);

                    return;
            }

        }

        /// <summary>
        /// Parses the contents of the NOTIFY message body.
        /// </summary>
        /// <param name="request">The received NOTIFY request.</param>
        /// <param name="subscription">The subscription that is refreshed by the notify request.</param>
        private void ProcessNotifyContent(Request request, Subscription subscription)
        {
            string mediaType = null;
            var eventHeader = request.GetAbstractExtensionHeader("Event") as EventHeader;
            // Without an Event header the body is not delivered to the subscription.
            if (eventHeader == null)
                return;
            var contentTypeHeader = request.GetHeader(HeaderType.ContentType) as ContentType;
            // The media type stays null when the request carries no Content-Type.
            if (contentTypeHeader != null)
            {
                mediaType = contentTypeHeader.MediaType.SIPStringPart();
            }
            var eventParams = new List<string>();
            // Event header parameter values are kept in their header order.
            foreach (var param in eventHeader.EventParam)
            {
                eventParams.Add(param.Value);
            }

            var notifyEventPackage = new EventPackage( eventHeader.EventType.EventPackage, mediaType, eventParams, request.Body);
            // The package is passed to the subscription together with the request's CSeq number.
            subscription.ReceiveNotification(notifyEventPackage, request.CSeq.Value);    
        }
    }
}
