/*
 * Wraps an ISIPDialog so that received requests and responses pass through a DialogMessageQueue,
 * and the inner dialog handles them one at a time in arrival order. Transmit calls, Terminate and
 * all properties go straight to the inner dialog. The inner dialog's events are raised again with
 * the wrapper as sender, so subscribers see the wrapper. Termination empties the queue before
 * Terminated is raised.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;

    class SIPDialogWrapper : ISIPDialog
    {
        ISIPDialog _dialog;
        DialogMessageQueue _queue;

        public SIPDialogWrapper(ISIPDialog dialog)
        {
            _dialog = dialog;
            _queue = new DialogMessageQueue();
            // The queue calls this for each message in turn and sends it to the matching inner
            // handler; messages that are neither Response nor Request are dropped.
            _queue.NextMessage += (object sender, SIPMessage e) =>
            {
                Response resp = e as Response;
                if (resp != null)
                {
                    _dialog.HandleReceivedResponse(resp);
                    return;
                }

                Request req = e as Request;
                if (req != null)
                {
                    _dialog.HandleReceivedRequest(req);
                    return;
                }
            };

            // Raised again from the wrapper so the sender is the wrapper, not the inner dialog.
            dialog.Terminated += (object sender, DialogTerminatedArgs e) => 
            {
                OnTerminated(e);
                return;
            };
            dialog.MessageSent += (object sender, SIPMessage e) => 
            {
                OnMessageSent(e);
                return;
            };
            dialog.MessageReceived += (object sender, SIPMessage e) => 
            {
                OnMessageReceived(e);
                return;
            };
            dialog.RemoteTransportChanged += (object sender, DialogTransportChangedEventArgs e) => 
            {
                OnRemoteTransportChanged(e);
                return;
            };
        }

        public event EventHandler<SIPMessage> MessageSent;

        public event EventHandler<SIPMessage> MessageReceived;

        public event EventHandler<DialogTerminatedArgs> Terminated;

        public event EventHandler<DialogTransportChangedEventArgs> RemoteTransportChanged;

        public DialogID DialogID
        {
            get { return _dialog.DialogID; }
        }

        public SIPAddress ContactAddress
        {
            get { return _dialog.ContactAddress; }
        }

        public Request RequestMessage
        {
            get { return _dialog.RequestMessage; }
        }

        public TransactionID LastRemoteInviteTransactionID
        {
            get { return _dialog.LastRemoteInviteTransactionID; }
        }

        public TransactionID LastLocalInviteTransactionID
        {
            get { return _dialog.LastLocalInviteTransactionID; }
        }

        public DialogTerminationReason? TerminationReason
        {
            get { return _dialog.TerminationReason; }
        }

        public SIPDialogState DialogState
        {
            get { return _dialog.DialogState; }
        }

        public SIPAddress RemoteTarget
        {
            get { return _dialog.RemoteTarget; }
        }

        public SIPAddress LocalURI
        {
            get { return _dialog.LocalURI; }
        }

        public SIPAddress RemoteURI
        {
            get { return _dialog.RemoteURI; }
        }

        public int LocalCSeq
        {
            get { return _dialog.LocalCSeq; }
        }

        public int RemoteCSeq
        {
            get { return _dialog.RemoteCSeq; }
        }

        public RemoteDialogContactInfo RemoteContactInfo
        {
            get { return _dialog.RemoteContactInfo; }
        }

        public List<RecRoute> RouteSet
        {
            get { return _dialog.RouteSet; }
        }

        public bool SecureFlag
        {
            get { return _dialog.SecureFlag; }
        }

        public int IncrementLocalSequenceNumber()
        {
            return _dialog.IncrementLocalSequenceNumber();
        }

        public Ozeki.Network.TransportInfo GetTransportInfo(Ozeki.Network.TransportInfo defaultTransport)
        {
            return _dialog.GetTransportInfo(defaultTransport);
        }

        public void HandleTransmitRequest(Request req)
        {
            _dialog.HandleTransmitRequest(req);
        }

        /// <summary>
        /// Queued instead of handled at once. The call may return before the inner dialog has seen
        /// the response if another message is being delivered.
        /// </summary>
        public void HandleReceivedResponse(Response resp)
        {
            _queue.Enqueue(resp);
        }

        public void HandleTransmitResponse(Response resp)
        {
            _dialog.HandleTransmitResponse(resp);
        }

        /// <summary>
        /// Queued like responses, so requests and responses share one ordered stream into the inner
        /// dialog.
        /// </summary>
        public void HandleReceivedRequest(Request req)
        {
            _queue.Enqueue(req);
        }

        public void Terminate(DialogTerminationReason reason = DialogTerminationReason.Normal)
        {
            _dialog.Terminate(reason);
        }

        private void OnMessageSent(SIPMessage e)
        {
            EventHandler<SIPMessage> tmp = MessageSent;
            if (tmp != null) tmp(this, e);
        }

        private void OnMessageReceived(SIPMessage e)
        {
            EventHandler<SIPMessage> tmp = MessageReceived;
            if (tmp != null) tmp(this, e);
        }

        private void OnTerminated(DialogTerminatedArgs e)
        {
            // Queued messages not yet delivered are dropped before Terminated subscribers run.
            _queue.Clear();
            EventHandler<DialogTerminatedArgs> tmp = Terminated;
            if (tmp != null) tmp(this, e);
        }

        private void OnRemoteTransportChanged(DialogTransportChangedEventArgs e)
        {
            EventHandler<DialogTransportChangedEventArgs> tmp = RemoteTransportChanged;
            if (tmp != null) tmp(this, e);
        }
    }
}
