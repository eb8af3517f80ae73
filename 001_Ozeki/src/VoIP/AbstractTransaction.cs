using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Abstract class for implementing generic transaction behaviour.
    /// </summary>
    public abstract class AbstractTransaction : ITransaction
    {
        /// <summary>
        /// Retransmission interval = T1
        /// </summary>
        protected uint T1 { get; set; }

        /// <summary>
        /// Bigger retransmission interval = T2
        /// </summary>
        protected static uint T2 { get; set; }

        /// <summary>
        /// Message lifetime = T4
        /// </summary>
        protected static uint T4 { get; set; }

        /// <summary>
        /// Current state the transaction is in.
        /// </summary>
        protected AbstractTransactionState CurrentState { get; set; }

        /// <summary>
        /// True if transaction works in invite mode, false otherwise.
        /// </summary>
        public bool InviteMode { get; protected set; }

        /// <summary>
        /// The request message passed to the transaction by the transaction user.
        /// </summary>
        public Request RequestMessage { get; private set; }

        /// <summary>
        /// The transaction ID matched for messages.
        /// </summary>
        public TransactionID TransactionID { get; protected set; }

        /// <summary>
        /// Transport is unreliable(UDP, false) or reliable(TCP, true)
        /// </summary>
        protected bool Unreliable { get; set; }

        /// <summary>
        /// Message to be retransmitted (SIP message)
        /// </summary>
        protected SIPMessage RetransmitMessage { get; set; }

        /// <summary>
        /// Transaction is client or server transaction
        /// </summary>
        public TransactionType TransactionType { get; protected set; }

        /// <summary>
        /// Transaction error info
        /// </summary>
        public TransactionErrorInfo TransactionError { get; private set; }

        /// <summary>
        /// Logger need for logging transaction layer events.
        /// </summary>
        protected ILog Logger { get; private set; }

        /// <summary>
        /// Transaction terminated event.
        /// </summary>
        internal event EventHandler TransactionTerminated;

        /// <summary>
        /// Transaction error occurred event.
        /// </summary>
        internal event EventHandler<TransactionErrorEventArgs> TransactionErrorOccurred;

        /// <summary>
        /// Builds the ACK sent from the client states; it pairs the stored request with the
        /// response being acknowledged.
        /// </summary>
        protected MessageFactory ItsMessageFactory;
        protected ISIPProtocolLayer ItsLowerProtocolLayer;
        protected ISIPProtocolLayer ItsUpperProtocolLayer;

        /// <summary>
        /// Created in the constructor but never taken by any lock here; each state guards its own
        /// timers.
        /// </summary>
        private readonly object _lockObj;

        internal AbstractTransaction(MessageFactory messageFactory, Request request, ISIPProtocolLayer lowerProtocolLayer, ISIPProtocolLayer upperProtocolLayer, bool unreliable, bool inviteMode, TransactionType type)
        {
            RequestMessage = request;
            ItsMessageFactory = messageFactory;
            ItsLowerProtocolLayer = lowerProtocolLayer;
            ItsUpperProtocolLayer = upperProtocolLayer;
            Unreliable = unreliable;
            InviteMode = inviteMode;
            TransactionType = type;
            TransactionError = TransactionErrorInfo.NO_ERROR;
            // The ID is derived from the request, so the request must be non-null and carry the
            // fields the ID is built from.
            TransactionID = TransactionID.GetTransactionID(request);
            // One logger per transaction, named after its ID, so log lines can be grouped per
            // transaction.
            Logger = LogManager.GetLogger(string.Format("SIP.Transaction.{0}", TransactionID));
            _lockObj = new object();

            // T1 is an instance property, but T2 and T4 are static and get rewritten by every new
            // transaction. Milliseconds: 500 ms, 4 s, 5 s.
            T1 = 500;
            T2 = 4000;
            T4 = 5000;
        }

        /// <summary>
        /// Starts the transaction.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Instance method to start client or server transaction after invoking factory method.
        /// </summary>
        /// <param name="msg"></param>
        public void HandleReceivedMessage(SIPMessage msg)
        {
            // A message that is neither a Request nor a Response is silently ignored.
            var request = msg as Request;
            if (request != null)
            {
                var rq = request;
                LogManager.LogWithCode(Logger, 30514, new object[] { rq.RequestLine.Method.Token });
                HandleReceivedRequest(rq);
                return;
            }

            var response = msg as Response;
            if (response != null)
            {
                var rp = response;
                LogManager.LogWithCode(Logger, 30514, new object[] { rp.StatusLine.StatusCode });
                HandleReceivedResponse(rp);
            }
        }

        /// <summary>
        /// Handles received request in client or in server mode.
        /// </summary>
        /// <param name="req"></param>
        internal abstract void HandleReceivedRequest(Request req);


        /// <summary>
        /// Handles received response in client or in server mode.
        /// </summary>
        /// <param name="resp"></param>
        internal abstract void HandleReceivedResponse(Response resp);

        protected void OnTransactionTerminated()
        {
            LogManager.LogWithCode(Logger, 30503, new object[] { });

            // The handler is copied to a local first so an unsubscribe on another thread between
            // the null check and the call cannot cause a null call.
            var terminated = TransactionTerminated;
            if (terminated != null)
            {
                terminated(this, EventArgs.Empty);
            }
        }

        protected void OnTransactionError(TransactionErrorInfo error, SIPMessage msg)
        {
            // The error is recorded before the handlers run, so a handler reading TransactionError
            // sees the new value.
            TransactionError = error;
            TransactionErrorEventArgs te = new TransactionErrorEventArgs(error, this, msg);
            LogManager.LogWithCode(Logger, 30504, new object[] { error });

            var errorOccured = TransactionErrorOccurred;
            if (errorOccured != null)
            {
                errorOccured(this, te);
            }
        }
        public void TransportError(SIPMessage msg)
        {
            // Messages that arrive before Start, or before the first state exists, are dropped.
            if (CurrentState == null)
            {
                return;
            }
            CurrentState.OnTransportError(msg);
        }

        /// <summary>
        /// The old state is disposed before the new one is built, so its timers stop before the
        /// next state can act. Exceptions from that dispose are swallowed so the transition still
        /// goes ahead.
        /// </summary>
        protected virtual void NextState(TransactionStates newState)
        {
            LogManager.LogWithCode(Logger, 30512, new object[] { newState });
            if (CurrentState != null)
            {
                try
                {
                    CurrentState.Dispose();
                }
                catch (Exception)
                {
                }
            }

            // A state can call back into NextState from its own Start, so nested transitions
            // happen inside this call. One case is a Completed state on a reliable transport going
            // straight to TERMINATED.
            CurrentState = CreateState(newState);
            CurrentState.Start();

            // Terminated is raised only after the TERMINATED state has started, so listeners see
            // the final state.
            if (newState == TransactionStates.TERMINATED)
            {
                OnTransactionTerminated();
            }
        }


        protected abstract AbstractTransactionState CreateState(TransactionStates newState);

        /// <summary>
        /// RetransmitMessage is the request for client transactions and the last received response
        /// for server ones. It is cast to Request if it is not a Response, so it must be one of the
        /// two.
        /// </summary>
        void ITransaction.State_Retransmit()
        {
            if (RetransmitMessage is Response)
            {
                LogManager.LogWithCode(Logger, 30513, new object[] { ((Response)RetransmitMessage).StatusLine.ReasonPhrase });
            }
            else
            {
                LogManager.LogWithCode(Logger, 30513, new object[] { ((Request)RetransmitMessage).RequestLine.Method.Type });
            }
            SendMessageToTransport(RetransmitMessage);
        }

        void ITransaction.State_PassToTU(SIPMessage msg)
        {
            if (msg is Response)
            {
                LogManager.LogWithCode(Logger, 30517, new object[] { ((Response)msg).StatusLine.ReasonPhrase });
            }
            else
            {
                LogManager.LogWithCode(Logger, 30517, new object[] { ((Request)msg).RequestLine.Method.Type });
            }
            ItsUpperProtocolLayer.HandleMessage(msg);
        }

        void ITransaction.State_SendToTransport(SIPMessage msg)
        {
            SendMessageToTransport(msg);
        }

        void ITransaction.State_StateChange(TransactionStates nextState)
        {
            NextState(nextState);
        }

        void ITransaction.State_InformTU(TransactionErrorInfo info, SIPMessage msg)
        {
            OnTransactionError(info, msg);
        }

        /// <summary>
        /// Creates an ACK for a received response and sends it to the network.
        /// </summary>
        /// <param name="response">Received response being acknowledged.</param>
        void ITransaction.State_SendAck(Response response)
        {
            // The ACK is built from the original request plus this response, and goes straight to
            // the lower layer without going through RetransmitMessage.
            Request ack = ItsMessageFactory.ClientTransactionCreateACKRequest(RequestMessage, response);
            SendMessageToTransport(ack);
            LogManager.LogWithCode(Logger, 30515, new object[] { response.StatusLine.StatusCode });
        }

        /// <summary>
        /// Virtual so the non-INVITE server transaction can remember the last response it sent.
        /// </summary>
        protected virtual void SendMessageToTransport(SIPMessage msg)
        {
            ItsLowerProtocolLayer.TransmitMessage(msg);
        }

        /// <summary>
        /// Only the current state is disposed; the transaction does not raise Terminated here.
        /// </summary>
        public virtual void Dispose()
        {
            if (CurrentState != null)
            {
                try
                {
                    CurrentState.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
