using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Passes invite messages of a call between its receivers and raises the related events.
    /// </summary>
    public class SessionInviteManager : IInviteManager
    {
        private ILocalInviteReceiverTask _receiver;
        private IAckReceiver _ackReceiver;

        public SessionInviteManager(ILocalInviteReceiverTask receiver, IAckReceiver ackReceiver)
        {
            _receiver = receiver;
            _ackReceiver = ackReceiver;
        }

        /// <summary>
        /// Incoming invite of the setup session
        /// </summary>
        public InviteArgs IncomingInviteArgs { get; private set; }

        public event EventHandler BeginCallIndication;

        /// <summary>
        /// Invoked when a valid initial invite is received from remote party. Received network parameters are extracted from invite.
        /// </summary>
        public event EventHandler<InviteArgs> InitialInviteReceived;

        /// <summary>
        /// Invoked when a status response is received to a sent invite. Response network parameters are
        /// is NOT processed and need to be handled by library user in callback function.
        /// </summary>
        public event EventHandler<InviteResponseArgs> InviteResponseReceived;

        /// <summary>
        /// Invoked when re-invite received. (e.g. OtherParty called Hold())
        /// </summary>
        public event EventHandler<InviteArgs> ReInviteReceived;

        public event EventHandler<AckArgs> AckReceived;

        public event EventHandler InviteFinished;


        public void BeginIncomingCall(UserSIPInfo info)
        {
            _receiver.OnBeginIncomingCall(info);
        }

        /// <summary>
        /// Sends an initial invite. This is the first request of a call setup session to initialize a call.
        /// </summary>
        /// <param name="args">Initial invite arguments</param>
        /// <returns>Always true</returns>
        public bool SendInitialInvite(InviteArgs args)
        {
            // Sending an initial invite on this session hands it straight to the local receiver,
            // which queues an incoming-call task.
            _receiver.OnInitialInviteReceived(args);
            return true;
        }

        /// <summary>
        /// Sends a re-invite for an ongoing call.
        /// </summary>
        /// <param name="args">Re-invite arguments</param>
        /// <returns>Always true</returns>
        public bool SendReInvite(InviteArgs args)
        {
            _receiver.OnRequestReceived(args);
            return true;
        }

        /// <summary>
        /// Sends a status response for a received invite
        /// </summary>
        /// <param name="args">Args of the status reponse</param>
        /// <returns>Always true</returns>
        public bool SendResponse(InviteResponseArgs args)
        {
            _receiver.OnResponseReceived(args);
            return true;
        }

        /// <summary>
        /// Sends ACK for a status response
        /// </summary>
        /// <param name="args">Args of the status response</param>
        /// <returns>Always true</returns>
        public bool SendACK(AckArgs args)
        {
            // Sending ACK also ends the invite exchange, so InviteFinished fires after the ACK is
            // delivered.
            _ackReceiver.OnAckReceived(args);
            OnInviteFinished();
            return true;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Invokes InitialInviteReceived
        /// </summary>
        public void OnInitialInviteReceived(InviteArgs args)
        {
            // Stored before the event fires, so handlers can already read IncomingInviteArgs.
            IncomingInviteArgs = args;

            if (InitialInviteReceived != null)
            {
                InitialInviteReceived(this, args);
            }
        }

        /// <summary>
        /// Invokes ReInviteReceived
        /// </summary>
        public void OnRequestReceived(InviteArgs args)
        {
            if (ReInviteReceived != null)
            {
                ReInviteReceived(this, args);
            }
        }

        /// <summary>
        /// Invokes InviteResponseReceived
        /// </summary>
        public void OnResponseReceived(InviteResponseArgs args)
        {
            if (InviteResponseReceived != null)
            {
                InviteResponseReceived(this, args);
            }
        }

        /// <summary>
        /// Invokes AckReceived
        /// </summary>
        public void OnAckReceived(AckArgs args)
        {
            if (AckReceived != null)
            {
                AckReceived(this, args);
            }
            
            // InviteFinished fires even when no AckReceived handler is attached.
            OnInviteFinished();
        }

        void OnInviteFinished()
        {
            if (InviteFinished != null)
            {
                InviteFinished(this, EventArgs.Empty);
            }
        }

        internal void OnBeginCallIndication()
        {
            if (BeginCallIndication != null)
            {
                BeginCallIndication(this, EventArgs.Empty);
            }
        }
    }
}
