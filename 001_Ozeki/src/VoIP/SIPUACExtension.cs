/*
 * Contracts for REFER-based transfers and SIP event subscriptions. An internal refer manager keeps
 * a checked CSeq, transfer state and subscription, and reacts to transfer responses and to blind
 * or attended requests. A transfer manager starts or cancels transfers by DialogID. Subscriptions
 * pass through several layers: a client-facing manager returning bools, a lower-level one
 * returning void, a sending user agent that refreshes and unsubscribes, a controller consulted on
 * acceptance, current state and termination, and a subscription manager that raises refresh, state
 * and event-package events.
 */
using System;
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal interface ISIPReferManager
    {
        int CheckedLocalCSeq { get; set; }
        TransferState TransferState { get; set; }
        /// <summary>
        /// Subscription can be set through this property or through SetSubscription.
        /// </summary>
        Subscription Subscription { get; set; }
        void SetSubscription(Subscription subscription);
        void OnTransferResponseReceived(TransferResponseArgs tArgs);
        void OnBlindTransferRequested(SIPAddress referredBy, SIPAddress target);
        void OnAttendedTransferRequested(SIPAddress referredBy, ISessionCall target, DialogID targetDialogID, SIPAddress targetSIPAddress);
    }

    public interface ITransferManager
    {
        /// <summary>
        /// Blind transfer targets an AddrSpec, while attended transfer names the target dialog and
        /// a PBX address.
        /// </summary>
        void BlindTransfer(DialogID dialogID, TransportInfo transportInfo, AddrSpec identity, AddrSpec target);
        void AttendedTransfer(DialogID dialogID, TransportInfo transportInfo, string pbxAddress, DialogID target);
        void CancelTransfer(DialogID dialogID);
    }

    /// <summary>
    /// Read-only except for SetExpires, with changes reported through StateChanged and
    /// NotificationReceived.
    /// </summary>
    public interface ISIPSubscription
    {
        string ID { get; }
        SIPAddress Account { get; }
        string EventType { get; }
        int Expires { get; }
        ISIPClient Owner { get; }
        SubscriptionState State { get; }
        event EventHandler<SubscriptionStateChangeEventArgs> StateChanged;
        event EventHandler<SIPEventNotificationArgs> NotificationReceived;
        void SetExpires(int interval);
    }

    public interface ISIPSubscriptionManager
    {
        /// <summary>
        /// The event type can be given as a string or a SIPEventType, and phoneNumber is optional.
        /// </summary>
        ISIPSubscription Create(string eventType, string phoneNumber = "");
        ISIPSubscription Create(SIPEventType eventType, string phoneNumber = "");
        bool Subscribe(ISIPSubscription subscription);
        bool Unsubscribe(ISIPSubscription subscription);
        ISIPSubscription Get(SIPEventType eventType);
        ISIPSubscription Get(string eventType);
    }

    public interface ISubscribeManager
    {
        Subscription Create(string eventType, string phoneNumber = "");
        void Subscribe(Subscription subscription);
        void Unsubscribe(Subscription subscription);
    }

    public interface ISubscribeSenderUA
    {
        Subscription CreateNewSubscription(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, TransportInfo transportInfo, string eventType, string phoneNumber = "");
        void SendInitialSubscribeRequest(Subscription subscriber);
        void RefreshSubscription(Subscription subscription);
        void Unsubscribe(Subscription subscriber);
    }

    public interface ISubscriptionController
    {
        bool IsAcceptableNewSubscription(INotifier notifier, Subscription subscription);
        string GetCurrentResourceState(INotifier notifier, Subscription subscription);
        void OnSubscriptionTerminated(INotifier notifier, Subscription subscription);
    }

    public interface ISubscriptionManager
    {
        event EventHandler<GenericEventArgs<Subscription>> RefreshTimerElapsed;
        event EventHandler<GenericEventArgs<Subscription>> SubscriptionStateChanged;
        event EventHandler<EventPackage> EventPackageSendIndication;
        /// <summary>
        /// Only the first six arguments are required; when omitted, dialogID is null, expires 30,
        /// eventId 0 and refresh true.
        /// </summary>
        Subscription CreateNewSubscription(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, TransportInfo transportInfo, string eventType, SIPDialogSide side, string phoneNumber = "", DialogID dialogID = null, int expires = 30, int eventId = 0, bool refresh = true);
        /// <summary>
        /// Same defaults as the overload above, but with no phoneNumber parameter.
        /// </summary>
        Subscription CreateActiveSubscription(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, TransportInfo transportInfo, string eventType, SIPDialogSide side, DialogID dialogID = null, int expires = 30, int eventId = 0, bool refresh = true);
        void RemoveSubscription(Subscription subscription);
    }
}
