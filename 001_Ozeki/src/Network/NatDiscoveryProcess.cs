/*
 * Runs NAT type discovery as a chain of tests, each result's NextState choosing the next one. A
 * test is built, wired to the request sender and started; when it finishes, its result is merged
 * into a running result and the next test begins. Requests go out through the shared sender, and a
 * test may first ask to reconnect the transport to another endpoint. On reaching Finished, the
 * merged type and mapped address become a NatInfo, the sender is closed, and both the Finished
 * event and the callback receive it.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class NatDiscoveryProcess
    {
        private IPEndPoint _localEndPoint;
        private NatRequestSender _requestSender;
        private AbstractNatDiscoveryTest _currentTest;
        private NatDiscoveryTestResult _prevResult;
        private NatDiscoveryTestResult _test1Result;
        private readonly NatDiscoveryCallback _callback;

        private ILog _logger;

        public event EventHandler<GenericEventArgs<NatInfo>> Finished;

        public NatDiscoveryProcess(NatRequestSender requestSender, NatDiscoveryCallback callback)
        {
            _requestSender = requestSender;
            _callback = callback;
            _localEndPoint = requestSender.LocalEndPoint;
            _logger = LogManager.GetLogger("NAT.Discovery." + _localEndPoint);
            LogManager.LogWithCode(_logger, 40400);
        }

        public void GetNatInfoAsync()
        {
            // Each run needs a fresh merged result, since UpdateResult only writes fields and
            // never clears them.
            _prevResult = new NatDiscoveryTestResult();
            NextState(NatDiscoveryTestStates.TestI);
        }

        private void NextState(NatDiscoveryTestStates nextState)
        {
            AbstractNatDiscoveryTest test = null;
            LogManager.LogWithCode(_logger, 40401, nextState);

            switch (nextState)
            {
                case NatDiscoveryTestStates.TestI: test = new Test1(_localEndPoint); break;
                case NatDiscoveryTestStates.TestIINat: test = new Test2Nat(_localEndPoint); break;
                case NatDiscoveryTestStates.TestIINoNat: test = new Test2NoNat(_localEndPoint); break;
                // Test1Again compares against the stored Test1 result, so this state only makes
                // sense after TestI has finished in the same run.
                case NatDiscoveryTestStates.TestIRound2: test = new Test1Again(_localEndPoint, _test1Result); break;
                case NatDiscoveryTestStates.TestIII: test = new Test3(_localEndPoint); break;
                case NatDiscoveryTestStates.Finished: OnFinished(); return;
                // Any unlisted state ends the run the same way as Finished.
                default: OnFinished(); return;
            }

            _currentTest = test;
            _currentTest.Finished += TestState_Finished;
            _currentTest.ContextSent += TestState_ContextSent;
            _currentTest.Reconnect += TestState_Reconnect;
            _currentTest.BeginTest();
        }

        private void TestState_Reconnect(object sender, GenericEventArgs<IPEndPoint> e)
        {
            _requestSender.Transport.Connect(e.Item.Address.ToString(), e.Item.Port);
        }

        private void TestState_ContextSent(object sender, GenericEventArgs<StunContext> e)
        {
            _requestSender.SendContext(e.Item);
        }

        private void TestState_Finished(object sender, GenericEventArgs<NatDiscoveryTestResult> e)
        {
            // Handlers are detached before moving on, so further events from the finished test no
            // longer reach this process.
            if (_currentTest != null)
            {
                LogManager.LogWithCode(_logger, 40402, _currentTest.State);
                _currentTest.Finished -= TestState_Finished;
                _currentTest.ContextSent -= TestState_ContextSent;
                _currentTest.Reconnect -= TestState_Reconnect;
                _currentTest = null;
            }
            if (sender is Test1) // Test 1
            {
                _test1Result = e.Item;
            }

            UpdateResult(e.Item);
            NextState(e.Item.NextState);
        }

        private void UpdateResult(NatDiscoveryTestResult testResult)
        {
            // Addresses are merged only when the new result has one, so later tests that leave
            // them null keep earlier values, while the NAT type always comes from the latest test.
            // Example: Test1 gives mapped address A with Unknown, then Test1Again gives no address
            // with SymmetricNAT, leaving A and SymmetricNAT.
            if (testResult.MappedAddress != null && !Equals(_prevResult.MappedAddress, testResult.MappedAddress))
            {
                _prevResult.MappedAddress = testResult.MappedAddress;
            }

            if (testResult.ChangedAddress != null && !Equals(_prevResult.ChangedAddress, testResult.ChangedAddress))
            {
                _prevResult.ChangedAddress = testResult.ChangedAddress;
            }
            if (!Equals(_prevResult.NatType, testResult.NatType))
            {
                _prevResult.NatType = testResult.NatType;
            }
        }

        private void OnFinished()
        {
            var natInfo = new NatInfo(_prevResult.NatType, _prevResult.MappedAddress);
            LogManager.LogWithCode(_logger, 40403, _prevResult.NatType, _prevResult.MappedAddress);

            // The sender is closed before anyone is notified, so Finished handlers and the
            // callback already see it closed.
            _requestSender.Close();

            EventHandler<GenericEventArgs<NatInfo>> ev = Finished;
            if (ev != null)
            {
                ev(this, new GenericEventArgs<NatInfo>(natInfo));
            }

            _callback(natInfo);
        }
    }
}
