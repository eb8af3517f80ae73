/*
 * Learns the public address with a single binding request through a NatRequestSender, blocking
 * with no timeout until the request finishes. The event and the sender are closed afterwards, so
 * each instance serves one call.
 */
using System.Net;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class PublicIPGatheringProcess
    {
        private NatRequestSender _requestSender;
        private readonly ManualResetEvent _resetEvent;

        public PublicIPGatheringProcess(NatRequestSender requestSender)
        {
            _requestSender = requestSender;
            _resetEvent = new ManualResetEvent(false);
        }

        public IPEndPoint GetPublicAddress()
        {
            BindingRequest bindingRequest = new BindingRequest();
            bindingRequest.Finished += (sender, e) =>
            {
                _resetEvent.Set();
            };
            _requestSender.SendContext(bindingRequest);
            _resetEvent.WaitOne();

            IPEndPoint publicAddress = bindingRequest.MappedAddress;
            // After this close, a second call cannot wait on the event.
            _resetEvent.Close();
            _requestSender.Close();

            return publicAddress;
        }
    }
}
