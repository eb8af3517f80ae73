/*
 * Routes SIP messages through transactions kept in a shared container, between a lower and an
 * upper protocol layer. Incoming responses go to their existing transaction. Incoming requests go
 * to an existing server transaction or start a new one, except an unmatched ACK, which is passed
 * straight up. Outgoing responses go through their server transaction, outgoing requests start a
 * new client transaction, and ACK goes straight down. Terminated transactions are removed and
 * disposed, and a closed transport reports an error to the transactions on that connection.
 * ItsUpperLayer and ItsLowerLayer should be set before traffic flows, because new transactions
 * receive them when built.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Implements basic TransactionLayer function <see cref="ITransactionLayer"/>
    /// </summary>
    public class TransactionLayer : ITransactionLayer, ISIPProtocolLayer
    {
        private MessageFactory messageFactory;
        private ITransactionContainer transactionContainer;
        private ISIPTransportLayer transportLayer;
        private ILog logger;

        /// <summary>
        /// Called at the end of the constructor, after the container and transport layer are
        /// resolved, because both handlers use them.
        /// </summary>
        private void subscribeForEvents()
        {
            transportLayer.TransportClosed += transportLayer_TransportClosed;
            transactionContainer.TransactionTerminated += transactionContainer_TransactionTerminated;
        }

        private void transportLayer_TransportClosed(object sender, TransportClosedEventArgs e)
        {
            // The closed connection's endpoints and protocol form a TransportInfo, which is the
            // key for finding the transactions bound to that connection.
            var localEndPoint = IPEndPointResolver.CreateIPEndPoint(e.LocalAddress, e.LocalPort);
            var remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(e.RemoteAddress, e.RemotePort);
            // Only the remote endpoint is checked here; without it no TransportInfo is built and
            // no transaction is notified.
            if (remoteEndPoint == null) return;
            TransportInfo transportinfo = new TransportInfo(localEndPoint, e.Protocol, remoteEndPoint);
            var transactions = transactionContainer.GetTransactions(transportinfo);

            foreach (var t in transactions)
            {
                // Each transaction on the closed connection gets the event's SIP message through
                // TransportError.
                t.TransportError(e.SIPMessage);
            }
        }

        private void transactionContainer_TransactionTerminated(object sender, GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>> e)
        {
            // Item1 is the terminated transaction; the termination reason in Item2 is not used
            // here.
            var transaction = e.Item.Item1;
            RemoveTransaction(transaction);
        }

        private void RemoveTransaction(AbstractTransaction transaction)
        {
            var transactionID = transaction.TransactionID;
            // Only the instance the container returns is disposed, so an ID the container no
            // longer holds (null result) leads to no disposal.
            var tsxFromContainer = transactionContainer.RemoveTransaction(transactionID);
            if (tsxFromContainer == null) return;
            DisposeTransaction(tsxFromContainer);
        }

        private void DisposeTransaction(AbstractTransaction transaction)
        {
            if (transaction != null)
            {
                // Transactions that do not implement IDisposable are left as they are.
                var disposable = transaction as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
        /// <summary>
        /// TransactionLayer constructor
        /// </summary>
        /// <param name="container"></param>
        public TransactionLayer(DependencyContainer container)
        {
            transactionContainer = container.Resolve<ITransactionContainer>();
            messageFactory = container.Resolve<MessageFactory>();
            transportLayer = container.Resolve<ISIPTransportLayer>();
            logger = LogManager.GetLogger("SIP.TransactionLayer");
            subscribeForEvents();
        }

        /// <summary>
        /// <see cref="ITransactionLayer.HandleMessage(SIPMessage)"/>
        /// </summary>
        /// <param name="msg"></param>
        public void HandleMessage(SIPMessage msg)
        {
            // Messages with no transaction ID, and responses with no stored transaction, stop
            // here; requests always pass this check.
            if (!IsAppropriateMessage(msg))
            {
                LogManager.LogWithCode(logger, 30500, msg.CallID?.Value);
                return;
            }
            HandleReceivedMessages(msg);
        }

        private void HandleReceivedMessages(SIPMessage msg)
        {
            var transactionID = TransactionID.GetTransactionID(msg);
            if (msg is Response)
            {
                AbstractTransaction clnTransaction = transactionContainer.GetTransaction(transactionID);
                if (clnTransaction != null)
                {
                    clnTransaction.HandleReceivedMessage(msg);
                    return;
                }
                // Reached when a response's transaction ID was found earlier but the lookup now
                // returns null.
                LogManager.LogWithCode(logger, 30501, transactionID);
                return;
            }
            if (msg is Request)
            {
                // A request whose transaction ID is already held, such as a retransmission, goes
                // to that transaction instead of starting another.
                if (transactionContainer.Contains(transactionID))
                {
                    var svrTransaction = transactionContainer.GetTransaction(transactionID);
                    if (svrTransaction != null)
                    {
                        svrTransaction.HandleReceivedMessage(msg);
                        return;
                    }
                    LogManager.LogWithCode(logger, 30502, transactionID);
                    return;
                }
                var req = msg as Request;
                // An ACK that matches no held transaction gets no server transaction of its own
                // and goes directly to the upper layer.
                if (SIPMessageUtils.IsRequest(req, MethodType.Ack))
                {
                    ItsUpperLayer.HandleMessage(req);
                    return;
                }
                var tsx = CreateServerTransaction(req);
                // The new transaction is started only if the container accepted it; if the ID
                // could not be added, it is never started.
                if (transactionContainer.AddTransaction(transactionID, tsx))
                {
                    tsx.Start();
                }
                return;
            }
        }

        private ServerTransaction CreateServerTransaction(Request req)
        {
            // The transport named in the top Via decides the UDP flag given to the new
            // transaction.
            bool isUdpTransport = (req.GetFirstVia().FirstViaParam.SendProtocol.Transport.Value == TransportType.Udp);
            if (SIPMessageUtils.IsRequest(req, MethodType.Invite))
            {
                return new InviteServerTransaction(messageFactory, req, ItsLowerLayer, ItsUpperLayer, isUdpTransport);
            }
            return new NonInviteServerTransaction(messageFactory, req, ItsLowerLayer, ItsUpperLayer, isUdpTransport);
        }

        private bool IsAppropriateMessage(SIPMessage msg)
        {
            var tsxId = TransactionID.GetTransactionID(msg);
            if (tsxId == null)
            {
                LogManager.LogWithCode(logger, 30516, msg.CallID?.Value);
                return false;
            }
            if (transactionContainer.Contains(tsxId)) return true;
            // A request with an unknown ID is accepted because it may open a new server
            // transaction; a response needs one already stored.
            if (msg is Request) return true;

            LogManager.LogWithCode(logger, 30500, tsxId);
            return false;
        }

        /// <summary>
        /// <see cref="ITransactionLayer.TransmitMessage(SIPMessage)"/>
        /// </summary>
        /// <param name="msg"></param>
        public void TransmitMessage(SIPMessage msg)
        {
            // ACK is sent without creating or looking up a transaction.
            if (SIPMessageUtils.IsRequest(msg, MethodType.Ack))
            {
                ItsLowerLayer.TransmitMessage(msg);
                return;
            }
            var transactionId = TransactionID.GetTransactionID(msg);
            // An outgoing response must belong to a held transaction; an outgoing request with an
            // unknown ID goes on to create one.
            if (!transactionContainer.Contains(transactionId) && (msg is Response))
            {
                LogManager.LogWithCode(logger, 30505, transactionId);
                return;
            }
            HandleTransmitMessage(msg);
        }

        private void HandleTransmitMessage(SIPMessage msg)
        {
            var transactionId = TransactionID.GetTransactionID(msg);
            if (msg is Response)
            {
                // The server transaction takes the outgoing response through
                // HandleReceivedMessage, the same entry point it uses for incoming requests.
                var tsx = transactionContainer.GetServerTransaction(transactionId);
                if (tsx == null)
                {
                    LogManager.LogWithCode(logger, 30506, transactionId);
                    return;
                }
                tsx.HandleReceivedMessage(msg);
                return;
            }
            if (msg is Request)
            {
                Request req = msg as Request;
                // A request whose ID already has a client transaction is not sent again.
                if (transactionContainer.GetClientTransaction(transactionId) != null)
                {
                    LogManager.LogWithCode(logger, 30507, transactionId);
                    return;
                }
                ClientTransaction tsx = CreateClientTransaction(req);
                // Storing the transaction under the request's ID lets HandleReceivedMessages route
                // later responses to it.
                transactionContainer.AddTransaction(transactionId, tsx);
                tsx.Start();
                return;
            }
        }

        private ClientTransaction CreateClientTransaction(Request req)
        {
            bool isUdpTransport = (req.GetFirstVia().FirstViaParam.SendProtocol.Transport.Value == TransportType.Udp);
            if (SIPMessageUtils.IsRequest(req, MethodType.Invite))
            {
                return new InviteClientTransaction(messageFactory, req, ItsLowerLayer, ItsUpperLayer, isUdpTransport);
            }
            return new NonInviteClientTransaction(messageFactory, req, ItsLowerLayer, ItsUpperLayer, isUdpTransport);
        }

        /// <summary>
        /// <see cref="ISIPProtocolLayer.ItsUpperLayer"/>
        /// </summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }
        /// <summary>
        /// <see cref="ISIPProtocolLayer.ItsLowerLayer"/>
        /// </summary>
        public ISIPProtocolLayer ItsLowerLayer { get; set; }
    }
}
