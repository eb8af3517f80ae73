/*
 * Runs the separate steps of a STUN-based NAT type probe, each step turning one server answer into
 * a NatDiscoveryTestResult that names the NAT type found so far and the step to run next. A step's
 * constructor builds its request through CreateRequest. BeginTest then raises ContextSent with
 * that request so a listener can transmit it. The request's Finished event comes back through
 * Context_Finished into the subclass's ProcessResponse, which raises Finished with the result.
 * Before sending, Test1Again raises Reconnect with the changed server address from the first test,
 * so its answer comes from a different server address.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    class NatDiscoveryTestResult
    {
        /// <summary>
        /// Test1 sets this either to the mapped IP from the response or, on a timeout or when no
        /// NAT is seen, to the local address; Test1Again compares its own mapped IP against it.
        /// </summary>
        public IPAddress MappedAddress { get; set; }
        /// <summary>
        /// Stays 0 unless Test1 reaches its final NAT branch.
        /// </summary>
        public int MappedPort { get; set; }
        /// <summary>
        /// The server's alternate end point, taken from the CHANGED_ADDRESS attribute; Test1Again
        /// reconnects to it.
        /// </summary>
        public IPEndPoint ChangedAddress { get; set; }
        public NatType NatType { get; set; }
        /// <summary>
        /// Tells the caller which test to run next; Finished ends the probe.
        /// </summary>
        public NatDiscoveryTestStates NextState { get; set; }

        public NatDiscoveryTestResult()
        {
        }
    }

    abstract class AbstractNatDiscoveryTest
    {
        /// <summary>
        /// The request for the current step. CreateRequest must set it before BeginTest or
        /// OnSendContext, otherwise ContextSent carries null; both shown constructors do this.
        /// </summary>
        private NatDiscoveryRequest _context;
        public event EventHandler<GenericEventArgs<NatDiscoveryTestResult>> Finished;
        public event EventHandler<GenericEventArgs<StunContext>> ContextSent;
        public event EventHandler<GenericEventArgs<IPEndPoint>> Reconnect;

        protected abstract void ProcessResponse(StunContext context);
        public abstract NatDiscoveryTestStates State { get; }

        protected ILog Logger { get; private set; }

        protected AbstractNatDiscoveryTest(IPEndPoint localEndPoint)
        {
            // The logger name includes the local end point, so log lines from probes on different
            // sockets stay apart.
            Logger = LogManager.GetLogger("NAT.Discovery." + localEndPoint);
        }

        public virtual void BeginTest()
        {
            LogManager.LogWithCode(Logger, 40404, State);
            OnSendContext();
        }

        /// <summary>
        /// Subscribes Context_Finished so the answer reaches ProcessResponse; both shown tests pass
        /// false for both flags.
        /// </summary>
        protected void CreateRequest(bool changeIP, bool changePort)
        {
            _context = new NatDiscoveryRequest(changeIP, changePort);
            _context.Finished += Context_Finished;
        }

        void Context_Finished(object sender, EventArgs e)
        {
            StunContext ctx = sender as StunContext;
            if (ctx == null) return;
            // Unsubscribing first means a repeated Finished on the same context is not processed
            // twice.
            ctx.Finished -= Context_Finished;
            ProcessResponse(ctx);
        }

        protected void OnSendContext()
        {
            EventHandler<GenericEventArgs<StunContext>> ev = ContextSent;
            if (ev != null) ev(this, new GenericEventArgs<StunContext>(_context));
        }

        protected void OnTestFinished(NatDiscoveryTestResult result)
        {
            EventHandler<GenericEventArgs<NatDiscoveryTestResult>> ev = Finished;
            if (ev != null) ev(this, new GenericEventArgs<NatDiscoveryTestResult>(result));
        }

        protected void OnReconnect(IPEndPoint remoteEndPoint)
        {
            EventHandler<GenericEventArgs<IPEndPoint>> ev = Reconnect;
            if (ev != null) ev(this, new GenericEventArgs<IPEndPoint>(remoteEndPoint));
        }
    }

    class Test1 : AbstractNatDiscoveryTest
    {
        private readonly IPAddress _localAddress;
        public Test1(IPEndPoint localEndPoint)
            : base(localEndPoint)
        {
            _localAddress = localEndPoint.Address;
            CreateRequest(false, false);
        }

        public override NatDiscoveryTestStates State
        {
            get { return NatDiscoveryTestStates.TestI; }
        }

        protected override void ProcessResponse(StunContext context)
        {
            NatDiscoveryTestResult result;

            // A timeout means no answer came back at all, and it is read as UDP being blocked; an
            // answer with no response message is handled below as Unknown instead.
            if (context.State == ContextState.TimedOut)
            {
                LogManager.LogWithCode(Logger, 40405, State, nameof(NatType.UdpBlocked));
                result = new NatDiscoveryTestResult
                {
                    MappedAddress = _localAddress,
                    NatType = NatType.UdpBlocked,
                    NextState = NatDiscoveryTestStates.Finished
                };

                OnTestFinished(result);
                return;
            }

            if (context.Response == null)
            {
                LogManager.LogWithCode(Logger, 40406, State);
                result = new NatDiscoveryTestResult
                {
                    NatType = NatType.Unknown,
                    NextState = NatDiscoveryTestStates.Finished
                };

                OnTestFinished(result);
                return;
            }

            IPEndPoint mappedAddress = context.MappedAddress;
            if (mappedAddress == null)
            {
                LogManager.LogWithCode(Logger, 40407, State);
                result = new NatDiscoveryTestResult
                {
                    NatType = NatType.Unknown,
                    NextState = NatDiscoveryTestStates.Finished
                };

                OnTestFinished(result);
                return;
            }

            IPAddress mappedIP = mappedAddress.Address;
            // The server saw the local IP itself, so no address translation took place and the
            // next step is the no-NAT branch of test II.
            if (mappedIP.Equals(_localAddress))
            {
                LogManager.LogWithCode(Logger, 40410, State);
                result = new NatDiscoveryTestResult
                {
                    MappedAddress = _localAddress,
                    NatType = NatType.Unknown,
                    NextState = NatDiscoveryTestStates.TestIINoNat
                };

                OnTestFinished(result);
                return;
            }

            // Without CHANGED_ADDRESS there is no alternate server end point for later tests to
            // use, so the probe ends here.
            var changedAddress = (MappedAddressAttribute)context.Response.GetAttribute(AttributeType.CHANGED_ADDRESS);
            if (changedAddress == null)
            {
                LogManager.LogWithCode(Logger, 40408, State);
                result = new NatDiscoveryTestResult
                {
                    NatType = NatType.Unknown,
                    NextState = NatDiscoveryTestStates.Finished
                };

                OnTestFinished(result);
                return;
            }

            LogManager.LogWithCode(Logger, 40409);
            result = new NatDiscoveryTestResult
            {
                MappedAddress = mappedIP,
                MappedPort = mappedAddress.Port,
                NatType = NatType.Unknown,
                ChangedAddress = new IPEndPoint(changedAddress.Address, (int)changedAddress.Port),
                NextState = NatDiscoveryTestStates.TestIINat
            };

            OnTestFinished(result);
        }
    }

    class Test1Again : AbstractNatDiscoveryTest
    {
        public override NatDiscoveryTestStates State
        {
            get { return NatDiscoveryTestStates.TestIRound2; }
        }

        private readonly NatDiscoveryTestResult _prevTest1Result;

        public Test1Again(IPEndPoint localEndPoint, NatDiscoveryTestResult prevTest1Result)
            : base(localEndPoint)
        {
            _prevTest1Result = prevTest1Result;
            CreateRequest(false, false);
        }

        public override void BeginTest()
        {
            LogManager.LogWithCode(Logger, 40404, State);

            // Reconnect is raised before OnSendContext so the listener can point the socket at the
            // changed address before the request goes out.
            OnReconnect(_prevTest1Result.ChangedAddress);
            OnSendContext();
        }

        protected override void ProcessResponse(StunContext context)
        {
            if (context.State == ContextState.TimedOut)
            {
                LogManager.LogWithCode(Logger, 40405, State, nameof(NatType.Unknown));
                ResponseError();
                return;
            }

            if (context.Response == null)
            {
                LogManager.LogWithCode(Logger, 40406, State);
                ResponseError();
                return;
            }

            // Reads MAPPED_ADDRESS straight from the response attributes rather than through
            // context.MappedAddress as Test1 does.
            var mappedAddress = (MappedAddressAttribute)context.Response.GetAttribute(AttributeType.MAPPED_ADDRESS);
            if (mappedAddress == null)
            {
                LogManager.LogWithCode(Logger, 40407, State);
                ResponseError();
                return;
            }

            LogManager.LogWithCode(Logger, 40412, State, mappedAddress.Address, _prevTest1Result.MappedAddress);

            NatDiscoveryTestResult result;
            // A different public IP or port seen from another server address means the mapping depends on
            // the destination, which is classed as symmetric NAT.
            if (!mappedAddress.Address.Equals(_prevTest1Result.MappedAddress) || (int)mappedAddress.Port != _prevTest1Result.MappedPort)
            {
                // For example, if the first test saw port 40000 and this test sees port 40001 on
                // the same IP, the port check fails and the probe ends as symmetric.
                LogManager.LogWithCode(Logger, 40413, State);
                result = new NatDiscoveryTestResult
                {
                    NatType = NatType.SymmetricNAT,
                    NextState = NatDiscoveryTestStates.Finished
                };

                OnTestFinished(result);
                return;
            }

            // The same IP and port came back from both server addresses, so the mapping does not
            // depend on the destination, and test III follows.
            LogManager.LogWithCode(Logger, 40414, State);
            result = new NatDiscoveryTestResult
            {
                NatType = NatType.Unknown,
                NextState = NatDiscoveryTestStates.TestIII
            };

            OnTestFinished(result);
        }

        /// <summary>
        /// Unlike Test1's failures, which end the probe, any failure in this step still moves on to
        /// test III with type Unknown.
        /// </summary>
        private void ResponseError()
        {
            var result = new NatDiscoveryTestResult
            {
                NatType = NatType.Unknown,
                NextState = NatDiscoveryTestStates.TestIII
            };

            OnTestFinished(result);
        }
    }
}
