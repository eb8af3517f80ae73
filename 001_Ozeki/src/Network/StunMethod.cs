/*
 * Gets the public address with one blocking STUN binding request and sends binding requests as
 * keep-alive, logging when the reported mapping changes. Both kinds of request go through the base
 * context layer, and only the first request's handler writes the stored mapped address that
 * GetMappedAddress returns.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Implementation for the STUN method of NAT traversal.
    /// </summary>
    internal class StunMethod : AbstractTraversalMethod
    {
        private IPEndPoint _mappedAddress;

        internal StunMethod(IPEndPoint localEndPoint, INatTransport transport)
            : base(localEndPoint, transport)
        {
            Type = NatTraversalMethod.STUN;
        }

        protected override IPEndPoint GetMappedAddress()
        {
            AutoResetEvent.Reset();

            BindingRequest bindingReq = new BindingRequest();
            bindingReq.Finished += BindingRequest_Finished;
            SendRequest(bindingReq);
            // Waits at most twice the request's timeout; on timeout or a response without an
            // address, the value from an earlier call, or null, is returned.
            AutoResetEvent.WaitOne(bindingReq.TimeOutLimit * 2);

            return _mappedAddress;
        }

        protected override void DoKeepAlive()
        {
            // The keep-alive request is built with true, unlike the plain request used to obtain
            // the address.
            BindingRequest bindingReq = new BindingRequest(true);
            bindingReq.Finished += KeepAliveRequest_Finished;
            SendRequest(bindingReq);
        }

        private void BindingRequest_Finished(object sender, EventArgs e)
        {
            StunContext stunContext = sender as StunContext;
            if (stunContext == null)
                return;

            stunContext.Finished -= BindingRequest_Finished;

            if (stunContext.MappedAddress != null)
                _mappedAddress = stunContext.MappedAddress;

            // Set runs even without an address so the waiting caller wakes before its timeout.
            AutoResetEvent.Set();
        }

        private void KeepAliveRequest_Finished(object sender, EventArgs e)
        {
            StunContext stunContext = sender as StunContext;
            if (stunContext == null)
                return;

            LogManager.LogWithCode(Logger, 40005);
            stunContext.Finished -= KeepAliveRequest_Finished;
            IPEndPoint receivedMapAddress = stunContext.MappedAddress;

            if (receivedMapAddress == null)
            {
                LogManager.LogWithCode(Logger, 40009);
                return;
            }

            // If the server returns a different mapped address, then it has bound
            // a different socket or changed NAT devices.
            if (receivedMapAddress.Address.Equals(_mappedAddress.Address) == false ||
                receivedMapAddress.Port != _mappedAddress.Port)
            {
                // A change is only logged; the stored mapped address keeps its earlier value.
                LogManager.LogWithCode(Logger, 40010, _mappedAddress, receivedMapAddress);
            }
        }
    }
}
