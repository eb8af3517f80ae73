/*
 * Tracks outgoing STUN transactions by transaction ID. Each incoming message goes to the
 * StunContext waiting for it, or to the data-indication handler when no context matches.
 * SendContext registers a context, adds the shared SOFTWARE attribute, starts the context's
 * timeout and hands the request to the transport. The context's Finished event removes it again.
 * When ReceiveResponse asks for a retry, the same request object is sent once more. Close detaches
 * from the transport and drops every pending context.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network 
{
    public class ContextLayer
    {
        private INatTransportLayer _transportLayer;
        /// <summary>
        /// Keyed by the request's transaction ID string. An entry lives from SendContext until the
        /// context raises Finished or Close runs.
        /// </summary>
        private ConcurrentDictionary<string, StunContext> _contexts;
        /// <summary>
        /// This one instance is added to every request sent through SendContext. Its value is
        /// NatManager.Software.
        /// </summary>
        private SoftwareAttribute _softwareAttribute;
        private ILog _logger;

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PeerDataReceived;

        public ContextLayer(IPEndPoint localEndPoint, INatTransportLayer transportLayer)
        {
            _logger = NatBinding.GetLogger(localEndPoint);
            _transportLayer = transportLayer;
            _transportLayer.MessageReceived += TransportLayer_MessageReceived;
            _contexts = new ConcurrentDictionary<string, StunContext>();
            _softwareAttribute = new SoftwareAttribute { Value = NatManager.Software };
        }

        internal bool SendContext(StunContext context)
        {
            if (context == null)
                return false;
            if (context.Request == null)
                return false;
            // Only Idle or Pending contexts are accepted. A context that has already succeeded,
            // failed or timed out is refused.
            if (context.State != ContextState.Idle && context.State != ContextState.Pending)
                return false;
            // The context is registered before it is sent, so a reply that arrives at once already
            // finds it. A repeated transaction ID is refused.
            if (!_contexts.TryAdd(context.Request.TransactionIdString, context))
            { 
                // ez nem kene hogy megtortenjen
                LogManager.LogWithCode(_logger, NATLogSource.AlreadyInProgress, context.Request.TransactionIdString);
                return false;
            }

            context.Finished += Context_Finished;
            context.Request.AddAttribute(_softwareAttribute);
            // Start sets Pending and arms the timeout before the request goes out.
            context.Start();
            _transportLayer.SendMessage(context.Request);

            return true;
        }

        private void Context_Finished(object sender, EventArgs e)
        {
            var context = sender as StunContext;
            if (context == null)
                return;

            context.Finished -= Context_Finished;
            StunContext c;
            _contexts.TryRemove(context.Request.TransactionIdString, out c);
        }

        private void TransportLayer_MessageReceived(object sender, GenericEventArgs<StunMessage> e)
        {
            var message = e.Item;

            StunContext context;
            if (_contexts.TryGetValue(message.TransactionIdString, out context))
            {
                // False means the context scheduled a retry after an error response. The same
                // Request, with any authentication attributes just added, is sent again under the
                // same transaction ID.
                if (!context.ReceiveResponse(message))
                    _transportLayer.SendMessage(context.Request);
            }
            else
            {
                // A message with an unknown transaction ID counts as unsolicited, and only data
                // indications are used.
                this.HandleIncomingRequest(message);
            }
        }

        private void HandleIncomingRequest(StunMessage message)
        {
            if (message.MessageType != MessageType.DataIndication)
                return;
            var dataAttribute = message.GetAttribute(AttributeType.DATA) as DataAttribute;
            var peerAddressAttribute = message.GetAttribute(AttributeType.XOR_PEER_ADDRESS) as XorPeerAddressAttribute;
            // A data indication missing either DATA or XOR-PEER-ADDRESS is dropped silently.
            if (dataAttribute == null || peerAddressAttribute == null)
                return;
            this.OnPeerDataReceived(new IPEndPoint(peerAddressAttribute.Address, peerAddressAttribute.Port), dataAttribute.Value);
        }

        private void OnPeerDataReceived(IPEndPoint remoteAddress, byte[] data)
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list even if a subscriber detaches in between.
            EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> peerDataReceived = PeerDataReceived;
            if (peerDataReceived == null)
                return;
            var result = new OzTuple<IPEndPoint, byte[]>(remoteAddress, data);
            peerDataReceived(this, new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(result));
        }

        public void Close()
        {
            _transportLayer.MessageReceived -= TransportLayer_MessageReceived;
            foreach (var pair in _contexts)
            {
                // CleanUp stops and disposes each timer without raising Finished, so
                // Context_Finished does not run for these contexts.
                pair.Value.CleanUp();
            }
            _contexts = new ConcurrentDictionary<string, StunContext>();
        }
    }
}
