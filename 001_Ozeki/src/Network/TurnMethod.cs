/*
 * Obtains and maintains a TURN relay allocation over the base class's transport. GetMappedAddress
 * sends an allocate request and blocks on the base AutoResetEvent until AllocateRequest_Finished
 * stores the mapped address and signals, or until the wait times out. DoKeepAlive sends refresh
 * requests, and SendCreatePermission blocks in the same way until its request finishes. Both
 * blocking calls reset and wait on that one shared event, so they must not overlap.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Implementation for the TURN method of NAT traversal.
    /// </summary>
    internal class TurnMethod : AbstractTraversalMethod
    {
        private IPEndPoint _mappedAddress;
        private readonly uint _allocationLifetime;

        internal TurnMethod(IPEndPoint localEndPoint, INatTransport transport)
            : this(localEndPoint, LifetimeAttribute._DEFAULT_LIFETIME, transport)
        {
        }

        internal TurnMethod(IPEndPoint localEndPoint, uint allocationLifeTime, INatTransport transport)
            : base(localEndPoint, transport)
        {
            Type = NatTraversalMethod.TURN;
            _allocationLifetime = allocationLifeTime;
            // The keep-alive interval is the lifetime less 10000; for example, a lifetime of 60000
            // gives 50000.
            KeepAliveInterval = (int) allocationLifeTime - 10000;
        }

        /// <summary>
        /// The configured server, whose credentials answer its challenges (401) to the requests.
        /// </summary>
        internal NatRemoteServer Server { get; set; }

        protected override IPEndPoint GetMappedAddress()
        {
            // The event is reset first so a signal left over from an earlier request cannot
            // release this wait early.
            AutoResetEvent.Reset();

            AllocateRequest allocateReq = new AllocateRequest(_allocationLifetime) { RemoteServer = Server };
            allocateReq.Finished += AllocateRequest_Finished;
            SendRequest(allocateReq);
            // If no answer arrives within twice the request timeout, the value stored earlier is
            // returned, which is null on a first attempt.
            AutoResetEvent.WaitOne(allocateReq.TimeOutLimit*2);

            return _mappedAddress;
        }

        protected override void DoKeepAlive()
        {
            RefreshRequest refreshReq = new RefreshRequest { RemoteServer = Server };
            refreshReq.Finished += KeepAliveRequest_Finished;
            SendRequest(refreshReq);
        }

        private void AllocateRequest_Finished(object sender, EventArgs e)
        {
            StunContext stunContext = sender as StunContext;
            if (stunContext == null)
                return;
            // A response without a mapped address keeps the old value, but the waiting caller is
            // released either way.
            if (stunContext.MappedAddress != null)
                _mappedAddress = stunContext.MappedAddress;

            AutoResetEvent.Set();
        }

        private static void KeepAliveRequest_Finished(object sender, EventArgs e)
        {
            StunContext stunContext = sender as StunContext;
            if (stunContext == null)
                return;

            // The handler detaches itself, so each finished refresh context drops its reference to
            // it.
            stunContext.Finished -= KeepAliveRequest_Finished;
        }

        internal void SendCreatePermission(string remoteAddress)
        {
            AutoResetEvent.Reset();

            // The remote address string is resolved with port 0, and only its IP address goes into
            // the request.
            CreatePermissionRequest permissionRequest =
                new CreatePermissionRequest(IPEndPointResolver.CreateIPEndPoint(remoteAddress, 0).Address) { RemoteServer = Server };
            permissionRequest.Finished += CreatePermissionRequest_Finished;
            SendRequest(permissionRequest);
            // This wait has no timeout, so the caller blocks until
            // CreatePermissionRequest_Finished signals.
            AutoResetEvent.WaitOne();
        }

        private void CreatePermissionRequest_Finished(object sender, EventArgs e)
        {
            AutoResetEvent.Set();
        }
    }
}
