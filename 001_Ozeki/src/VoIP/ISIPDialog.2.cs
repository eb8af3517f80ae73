using System;
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A single SIP dialog, keeping local and remote CSeq, the route set and the targets.
    /// </summary>
    public interface ISIPDialog
    {
        DialogID DialogID { get; }
        SIPAddress ContactAddress { get; }
        Request RequestMessage { get; }
        TransactionID LastRemoteInviteTransactionID { get; }
        SIPAddress RemoteTarget { get; }
        SIPAddress LocalURI { get; }
        SIPAddress RemoteURI { get; }
        int LocalCSeq { get; }
        int RemoteCSeq { get; }
        RemoteDialogContactInfo RemoteContactInfo { get; }
        List<RecRoute> RouteSet { get; }
        bool SecureFlag { get; }
        event EventHandler<SIPMessage> MessageSent;
        event EventHandler<SIPMessage> MessageReceived;
        event EventHandler<DialogTerminatedArgs> Terminated;
        event EventHandler<DialogTransportChangedEventArgs> RemoteTransportChanged;

        void HandleTransmitRequest(Request req);
        void HandleReceivedResponse(Response resp);
        void HandleTransmitResponse(Response resp);
        void HandleReceivedRequest(Request req);
        void Terminate(DialogTerminationReason reason = DialogTerminationReason.Normal);
        /// <summary>
        /// Increments the local CSeq and returns the new value, so each in-dialog request gets a
        /// higher number.
        /// </summary>
        int IncrementLocalSequenceNumber();
        /// <summary>
        /// Uses defaultTransport when the dialog has no transport of its own.
        /// </summary>
        TransportInfo GetTransportInfo(TransportInfo defaultTransport = null);
    }
}
