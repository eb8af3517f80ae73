/*
 * Handles incoming SIP SUBSCRIBE requests on the server side. Each request is checked for an Event
 * header, a registered notifier, an acceptable Expires value and a Contact. It is then treated as
 * a new subscription when no dialog ID can be computed from it, or as a refresh of an existing one
 * otherwise. Accepted requests get a 202 response and then an immediate NOTIFY carrying the
 * current resource state. UserAgent must be set before HandleRequest runs, because every response
 * goes out through it.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Server side of the Subscribe plugin.
    /// </summary>
    public class SubscribeUAS : IUASExtension
    {
        /// <summary>
        /// Shortest expiry in seconds that the range check accepts, and the value sent back in the
        /// Min-Expires header of a 423 response.
        /// </summary>
        private const int minExpires = 60;

        private readonly MessageFactory _messageFactory;
        private readonly ISubscriptionManager _subscriptionManager;
        private readonly ISubscriptionController _subscriptionController;
        private readonly SubscriptionContainer _subscriptionContainer;
        private readonly NotifierContainer _notifierContainer;
        private readonly INotifySenderUA _notifierUA;
        private readonly IDialogContainer _dialogContainer;
        private readonly UAInstanceContainer _uaContainer;

        /// <summary>
        /// Nothing in this class changes it after initialization, so the minimum-expiry check is
        /// on.
        /// </summary>
        private bool _minExpiresEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscribeUAS"/> class.
        /// </summary>
        /// <param name="container">The object that can provide the dependencies of the class.</param>
        public SubscribeUAS(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _subscriptionManager = container.Resolve<ISubscriptionManager>();
            _subscriptionController = container.Resolve<ISubscriptionController>();
            _subscriptionContainer = container.Resolve<SubscriptionContainer>();
            _notifierContainer = container.Resolve<NotifierContainer>();
            _notifierUA = container.Resolve<INotifySenderUA>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>();

            // The handler is attached to the shared manager, so it runs for state changes of every
            // subscription that manager reports, not only those created here.
            _subscriptionManager.SubscriptionStateChanged += SubscriptionManager_SubscriptionStateChanged;
        }

        /// <summary>
        /// Gets or sets the object of the <see cref="IUserAgentLayer"/> interface.
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Determines if the plugin should handle a request.
        /// </summary>
        /// <param name="req">The request that should be checked.</param>
        /// <returns>true if the plugin can handle the request.</returns>
        public bool CanHandleRequest(Request req)
        {
            return SIPMessageUtils.IsRequest(req, SIPMethod.SUBSCRIBE);
        }

        /// <summary>
        /// Handles a request.
        /// </summary>
        /// <param name="req">The request to handle.</param>
        public void HandleRequest(Request req)
        {
            // A null result is what sends the request down the new-subscription path further
            // below.
            var dialogID = DialogID.UASCalculateFromSIPMessage(req);
            string eventType = EventIDEx.GetEventType(req);
            if (eventType == null)
            {
                // A request without an Event header gets a 400 response.
                SendBadRequest(req, dialogID);
                return;
            }
            // An event type with no registered notifier gets a 489 Bad Event response.
            INotifier notifier = _notifierContainer.GetNotifier(eventType);
            if (notifier == null)
            {
                //Not Accepted
                SendBadEvent(req, dialogID);
                return;
            }
            //Set expiry time
            int expiresTimeSeconds = 30;
            // Without an Expires header the 30-second default stands and the minimum check is
            // skipped.
            var expiresHeader = req.GetHeader(HeaderType.Expires) as ExpiresHeader;
            if (expiresHeader != null)
            {
                expiresTimeSeconds = expiresHeader.DeltaSeconds;
                // Only values strictly between 0 and 3600 are checked, so 0 (unsubscribe) and
                // values of 3600 or more pass unchanged. For example, Expires 45 gets a 423 with
                // Min-Expires 60, while 60 continues.
                if (_minExpiresEnabled && expiresTimeSeconds > 0 && expiresTimeSeconds < 3600)
                {
                    if (expiresTimeSeconds < minExpires)
                    {
                        //423 Interval too small
                        var minExpiresResponse = _messageFactory.GenerateResponse(req, SIPStatusCode.IntervalTooBrief, "Interval too small", dialogID);
                        minExpiresResponse.AddHeader(new MinExpires(minExpires));
                        UserAgent.TransmitMessage(minExpiresResponse);
                        return;
                    }
                }
            }
            //Check accepted body types
            var mediaTypes = new List<string>();
            var acceptHeader = req.GetHeader(HeaderType.Accept) as Accept;
            if (acceptHeader != null)
            {
                foreach (var type in acceptHeader.AcceptRange)
                {
                    // Builds one "type/subtype" string per Accept range; for example, ranges
                    // "application" and "xml" give "application/xml".
                    mediaTypes.Add(string.Format("{0}/{1}", type.MediaRangeOne, type.MediaRangeTwo));
                }
            }
            int eventID = EventIDEx.GetEventID(req);

            // The Contact is checked before any subscription state is created or changed.
            if (req.GetContact() == null)
            {
                SendBadRequest(req, dialogID);
                return;
            }
            if (dialogID == null)
            {
                HandleNewSubscription(req, eventType, eventID, expiresTimeSeconds, notifier);
                return;
            }
            
            HandleSubscriptionRefresh(req, dialogID, eventID, eventType, expiresTimeSeconds, notifier);
        }

        /// <summary>
        /// The subscription is created before the acceptance decision so the controller can inspect
        /// it; a rejected one is removed again right away.
        /// </summary>
        private void HandleNewSubscription(Request req, string eventType, int eventID, int expires, INotifier notifier)
        {
            IUserAgentInstance uaInstance = _uaContainer.Get(req);
            if (uaInstance == null)
            {
                // This overload generates a fresh To tag, because a new request has no dialog yet.
                SendBadRequest(req);
                return;
            }
            
            // The contact is built from the local endpoint the request arrived on, not from the
            // request's own Contact header.
            var contact = GetContact(req);
            // The 202 response is generated first so that its new To tag defines the dialog ID the
            // subscription is stored under.
            var okResp = _messageFactory.GenerateResponse(req, SIPStatusCode.Accepted, newToTag: true);
            var dialogID = DialogID.UASCalculateFromSIPMessage(okResp);
            var account = req.RequestLine.Uri.ToSIPAddress();
            var subscription = _subscriptionManager.CreateActiveSubscription(uaInstance, account, contact.ToSIPAddress(), 
                req.TransportInfo, eventType, SIPDialogSide.UAS, dialogID, expires, eventID);
            if (_subscriptionController.IsAcceptableNewSubscription(notifier, subscription))
            {
                //Dialog is created upon Accepted (202) response
                UserAgent.TransmitMessage(okResp);
                // Runs only after the 202 has been sent, so the first NOTIFY follows the response
                // that creates the dialog.
                var resourceStatus = _subscriptionController.GetCurrentResourceState(notifier, subscription);

                _notifierUA.SendNotifyRequest(subscription, notifier.ContentType, resourceStatus);
            }
            else
            {
                _subscriptionManager.RemoveSubscription(subscription);
                // Reuses the To tag of the unsent 202, so the 489 response carries the same tag
                // that the discarded subscription used.
                Response notAcceptedResponse = _messageFactory.GenerateResponse(req, SIPStatusCode.BadEvent, newToTag: true, 
                    toTag: okResp.To.TagParam.Value);
                UserAgent.TransmitMessage(notAcceptedResponse);
            }
        }

        /// <summary>
        /// Looks up the subscription by dialog, event ID and event type; an unknown combination
        /// gets a 481 response.
        /// </summary>
        private void HandleSubscriptionRefresh(Request req, DialogID dialogID, int eventID, string eventType, int expires, INotifier notifier)
        {

            var subscriptionID = new SubscriptionID(dialogID, eventID, eventType);
            var subscription = _subscriptionContainer.GetSubscription(subscriptionID);
            if (subscription == null)
            {
                UserAgent.TransmitMessage(_messageFactory.GenerateResponse(req, SIPStatusCode.CallTransactionDoesNotExist, "Call/Transaction Does Not Exist", dialogID));
                return;
            }
            // Expires 0 terminates the subscription, but a 202 and a NOTIFY are still sent
            // afterwards.
            subscription.SetExpires(expires);
            if (expires == 0)
            {
                subscription.SetState(SubscriptionState.Terminated, TerminationReason.Timeout, false);
            }
            Response okResp = _messageFactory.GenerateResponse(req, SIPStatusCode.Accepted, dialogID);
            UserAgent.TransmitMessage(okResp);

            var resourceStatus = _subscriptionController.GetCurrentResourceState(notifier, subscription);

            _notifierUA.SendNotifyRequest(subscription, notifier.ContentType, resourceStatus);
            // Raised last, after both the 202 response and the NOTIFY have been transmitted.
            subscription.OnStateChanged();
        }

        private void SendBadEvent(Request req, DialogID dialogID)
        {
            Response badEventResponse = _messageFactory.GenerateResponse(req, SIPStatusCode.BadEvent, "Bad Event", dialogID);
            UserAgent.TransmitMessage(badEventResponse);
        }

        /// <summary>
        /// Used when no dialog exists yet, so the response gets a newly generated To tag.
        /// </summary>
        private void SendBadRequest(Request req)
        {
            Response badReqResp = _messageFactory.GenerateResponse(req, SIPStatusCode.BadRequest, newToTag: true);
            UserAgent.TransmitMessage(badReqResp);
        }

        private void SendBadRequest(Request req, DialogID dialogID)
        {
            // Carries the given dialog ID, which may be null for requests rejected before a dialog
            // exists.
            var badRequestResp = _messageFactory.GenerateResponse(req, SIPStatusCode.BadRequest, dialogID: dialogID);
            UserAgent.TransmitMessage(badRequestResp);
        }

        private AddrSpec GetContact(Request req)
        {
            string newUser = req.RequestLine.Uri.Username;
            string newHost = req.TransportInfo.LocalEndPoint.Address.ToString();
            if (req.TransportInfo.LocalEndPoint.Port != 5060)
                newHost = newHost + ":" + req.TransportInfo.LocalEndPoint.Port;
            var newAddr = new AddrSpec(req.RequestLine.Uri.Type, newUser, newHost, null, null);
            return newAddr;
        }

        private void SubscriptionManager_SubscriptionStateChanged(object sender, GenericEventArgs<Subscription> e)
        {
            Subscription subscription = e.Item;
            // Only terminated subscriptions that have a dialog and a registered notifier reach the
            // controller; all other state changes are ignored.
            if (subscription.State.IsTerminated())
            {
                if (subscription.DialogID == null)
                {
                    return;
                }
                INotifier notifier = _notifierContainer.GetNotifier(subscription.EventType);
                if (notifier == null)
                    return;
                _subscriptionController.OnSubscriptionTerminated(notifier, subscription);
            }
        }
    }
}
