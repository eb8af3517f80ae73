using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using Ozeki.Common;
using Timer = System.Timers.Timer;

// For generating candidates the client MUST perform the following steps for each ICE candidate:

// The agent obtains a complete list of local candidates; each entry in the list consists of a local candidate and its foundation.
// The agent assigns one or more candidate pairs.
// The agent uses server reflexive candidates as STUN servers to obtain additional candidates with 
// reflexive transport addresses, as follows:

// 1.The agent takes the list of “STUN or TURN server” candidates. 
// The STUN or TURN server candidate is a combination of an IP address and port as discussed in Section 5.
// 2.The agent pairs each local candidate in the list with
// 3.The agent sorts the ordered candidate pairs, and eliminates redundant candidate pairs, the local candidates are removed.
// 4. The agent sorts the candidates.

// In this list, preferred candidates appear higher in the list.

namespace Ozeki.Network
{
    /// <summary>
    /// Collects host, server-reflexive and relay candidates through STUN requests that a subscriber
    /// to OnSendRequest sends, and refreshes them on a timer.
    /// </summary>
    class CandidateGatherer
    {
        public event EventHandler<GenericEventArgs<StunContext>> OnSendRequest;

        private int _maxCandidates = 10; // STUN candidates

        public List<Candidate> Candidates { get; set; }
        private readonly List<Candidate> _tempList = new List<Candidate>();
        private readonly IPEndPoint _localAddress;
        /// <summary>
        /// Relay allocation lifetime in seconds; it is sent in the Allocate request and copied to
        /// the candidate.
        /// </summary>
        private uint _allocationLifeTime = 300;

        /// <summary>
        /// Timer period in milliseconds, which is also added to each relay's RefreshTimer on every
        /// tick.
        /// </summary>
        private int _keepAliveInterval = 5000;
        private readonly Timer _keepAliveTimer;
        public IPEndPoint RemoteEndPoint { get; set; } // The TCP/IP Endpoint associated with the TCP connection

        private readonly Queue<Candidate> _keepAliveQueue = new Queue<Candidate>(); // Used to store the candidates in the same order as the responses received to track the candidate rate
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);

        protected void DoSendRequest(GenericEventArgs<StunContext> e)
        {
            EventHandler<GenericEventArgs<StunContext>> ev = OnSendRequest;
            if (ev != null) ev(this, e);
        }

        public CandidateGatherer(IPEndPoint localAddress)
        {
            Candidates = new List<Candidate>();
            _localAddress = localAddress;
            _keepAliveTimer = new Timer(_keepAliveInterval);
            _keepAliveTimer.Elapsed += _keepAliveTimer_Elapsed;
        }

        void _keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            KeepAliveCandidates();
        }

        /// <summary>
        /// Discovery Process
        /// </summary>
        internal List<Candidate> GatherLocalCandidates()
        {
            // Start
            Candidates.Clear();
            // All three gather steps share _tempList, so each result has to be copied into
            // Candidates by AddRange before the next step clears the list.
            Candidates.AddRange(GatherHostCandidates());
            Candidates.AddRange(GatherServerReflexiveCandidates());
            Candidates.AddRange(GatherRelayedCandidates());

            // Foundations need Base and priorities need Type, so both are computed only after
            // every gather step has finished.
            ComputeFoundations();
            PrioritizeCandidates();
            EliminateRedundantCandidates();

            // Sort by priority: Highest goes first
            Candidates.Sort((c1, c2) => c2.Priority.CompareTo(c1.Priority));

            // Marks defaults after sorting, so host candidates are flagged in priority order.
            ChooseDefaultCandidates();

            return Candidates;
        }

        // Host Candidates
        private IEnumerable<Candidate> GatherHostCandidates()
        {
            _tempList.Clear();
            Candidate hostCandidate = MakeCandidate(_localAddress, CandidateType.Host);
            _tempList.Add(hostCandidate);
            return _tempList;
        }

        internal List<Candidate> GatherServerReflexiveCandidates()
        {
            _tempList.Clear();
            // The caller blocks until the Finished handler calls Set. A null context or missing
            // response also calls Set, with no candidate added.
            _resetEvent.Reset();
            var request = new BindingRequest(false);
            request.Finished += GatherServerReflexiveCandidates_Finished;
            DoSendRequest(new GenericEventArgs<StunContext>(request));
            _resetEvent.WaitOne();
            return _tempList;
        }

        void GatherServerReflexiveCandidates_Finished(object sender, EventArgs e)
        {
            StunContext ctx = sender as StunContext;
            if (ctx == null) { _resetEvent.Set(); return; }
            if (ctx.Response == null) { _resetEvent.Set(); return; } // Timeout
            IPEndPoint mappedAddress = ctx.MappedAddress;
            if (mappedAddress != null)
            {
                Candidate candidate = MakeCandidate(mappedAddress, CandidateType.ServerReflexive);
                _tempList.Add(candidate);
            }
            _resetEvent.Set();
        }

        internal List<Candidate> GatherRelayedCandidates()
        {
            _tempList.Clear();
            _resetEvent.Reset();
            var request = new AllocateRequest(_allocationLifeTime);
            request.Finished += AllocateRequest_Finished;
            DoSendRequest(new GenericEventArgs<StunContext>(request));
            _resetEvent.WaitOne();

            return _tempList;
        }

        void AllocateRequest_Finished(object sender, EventArgs e)
        {
            StunContext ctx = sender as StunContext;
            if (ctx == null) { _resetEvent.Set(); return; }
            if (ctx.Response == null) { _resetEvent.Set(); return; } // Timeout
            if (e != null)
            {
                IPEndPoint mappedAddress = ((AllocateRequest)ctx).MappedAddress;
                // The != check compares references, not address values.
                if (mappedAddress != null && mappedAddress != _localAddress) // no nat test
                {
                    Candidate candidate = MakeCandidate(mappedAddress, CandidateType.Relay);
                    candidate.LifeTime = _allocationLifeTime;

                    _tempList.Add(candidate);
                }
            }
            _resetEvent.Set();
        }

        private void AddCandidate(IPEndPoint transportAddress, CandidateType type)
        {
            // Additions stop once the list reaches _maxCandidates; extra addresses are dropped
            // silently.
            if (Candidates.Count == _maxCandidates)
            {
                return;
            }
            Candidate candidate = MakeCandidate(transportAddress, type);
            Candidates.Add(candidate);
        }

        internal Candidate MakeCandidate(IPEndPoint transportAddress, CandidateType type)
        {
            return new Candidate
            {
                Type = type,
                TransportAddress = transportAddress,
                Base = (type == CandidateType.Host) // The candidates with same base share the same port for sending packets
                ? transportAddress
                : _localAddress,
            };
        }

        /// <summary>
        /// Candidates with the same type, base IP and STUN server share a foundation number,
        /// counted from 1 in order of first appearance. Example: host, srflx, host on the same base
        /// give 1, 2, 1.
        /// </summary>
        private void ComputeFoundations()
        {
            List<string> fLUT = new List<string>();
            int foundationIndex = 0;

            foreach (Candidate candidate in Candidates)
            {
                // Type, BasePort, BaseIP, STUN Server's IP
                StringBuilder sb = new StringBuilder();
                sb.Append((int)candidate.Type);
                sb.Append(candidate.Base.Address);
                sb.Append(RemoteEndPoint); // STUN Server's IP

                sb.Append(17);
                string f = sb.ToString();
                if (!fLUT.Contains(f))
                {
                    fLUT.Add(f);
                    foundationIndex++;
                    candidate.Foundation = foundationIndex.ToString();
                }
                else
                {
                    candidate.Foundation = (fLUT.IndexOf(f) + 1).ToString();
                }
            }
        }

        private void PrioritizeCandidates()
        {
            foreach (Candidate candidate in Candidates)
            {
                candidate.ComputePriority();
            }
        }

        private void EliminateRedundantCandidates()
        {
            // Removes later duplicates that have the same transport address and base. j is
            // decreased so the element that moves into the freed slot is still checked.
            for (int i = 0; i < Candidates.Count; i++)
            {
                for (int j = i + 1; j < Candidates.Count; j++)
                    if (Candidates[i].TransportAddress.Equals(Candidates[j].TransportAddress) && Candidates[i].Base.Equals(Candidates[j].Base))
                    {
                        Candidates.Remove(Candidates[j]);
                        j--;
                    }
            }
        }

        private void ChooseDefaultCandidates()
        {
            for (int i = 0; i < Candidates.Count; i++)
            {
                if (Candidates[i].Type == CandidateType.Host)
                {
                    Candidates[i].IsDefault = true;
                }
            }
        }

        // Start Periodic Refreshes to Keep Candidates Active
        private void StartKeepAlive()
        {
            _keepAliveTimer.Start();
        }

        private void KeepAliveCandidates()
        {
            for (int i = 0; i < Candidates.Count; i++)
            {
                Candidate c = Candidates[i];
                switch (c.Type)
                {
                    case CandidateType.Relay: // Keep-Alive RELAY candidates with RefreshRequest
                        c.RefreshTimer += _keepAliveInterval;
                        // Precedence makes this LifeTime minus 5, not (LifeTime minus interval) in
                        // seconds. RefreshTimer grows in milliseconds, so with lifetime 300 a
                        // refresh goes out on every tick after the first.
                        int timeoutFactor = (int)c.LifeTime - _keepAliveInterval / 1000;
                        if (c.RefreshTimer > timeoutFactor)
                        {
                            c.RefreshTimer = 0;
                            var refreshRequest = new RefreshRequest();
                            DoSendRequest(new GenericEventArgs<StunContext>(refreshRequest));
                            refreshRequest.Finished += RelayKeepAliveReq_OnComplete;
                            // Responses are matched to candidates by FIFO order of this queue, so
                            // the requests must finish in the order they were sent.
                            _keepAliveQueue.Enqueue(c);
                        }
                        break;

                    case CandidateType.ServerReflexive: // Keep-Alive SERV-REFL candidates with BindingRequest (to STUN server)
                        var bindingRequest = new BindingRequest(false);
                        DoSendRequest(new GenericEventArgs<StunContext>(bindingRequest));
                        bindingRequest.Finished += ServReflKeepAliveReq_Finished;
                        _keepAliveQueue.Enqueue(c);
                        break;
                }
            }
        }

        private void ServReflKeepAliveReq_Finished(object sender, EventArgs e)
        {
            StunContext ctx = sender as StunContext;
            if (ctx == null) return;
            if (_keepAliveQueue.Count == 0) return;
            // The candidate is dequeued before the timeout check, so a timeout keeps the queue in
            // step with later responses.
            Candidate candidate = _keepAliveQueue.Dequeue();
            if (ctx.Response == null) return; // Timeout
            if (e != null)
            {
                IPEndPoint mappedAddress = ctx.MappedAddress;
                if (mappedAddress != null && !candidate.TransportAddress.Address.Equals(mappedAddress.Address))
                {
                    Candidates.Remove(candidate); // conditional remove

                    // Is the port changes ignored => No test if ports changes as well
                    IPEndPoint back = new IPEndPoint(mappedAddress.Address, mappedAddress.Port);
                    AddCandidate(back, CandidateType.ServerReflexive);
                }
            }
        }

        private void RelayKeepAliveReq_OnComplete(object sender, EventArgs e)
        {
            StunContext ctx = sender as StunContext;
            if (ctx == null) return;
            if (_keepAliveQueue.Count == 0) return;
            // As for the server-reflexive keep-alive, the candidate is dequeued before the timeout
            // check, so a timeout keeps the queue in step with later responses.
            Candidate candidate = _keepAliveQueue.Dequeue();
            if (ctx.Response == null) return; // Timeout
            if (e != null)
            {
                StunMessage message = ctx.Response;
                if (message.ContainsAttribute(AttributeType.ERROR_CODE) && // if response error says the allocation is missing => re-create
                    ((ErrorCodeAttribute)message.GetAttribute(AttributeType.ERROR_CODE)).ErrorCode == ErrorCode.AllocationMismatch)
                {
                    // An allocation-mismatch error means the relay allocation is gone, so the
                    // candidate is dropped and a new allocation is requested. This call blocks
                    // until that request finishes.
                    Candidates.Remove(candidate);
                    Candidates.AddRange(GatherRelayedCandidates());
                }
            }
        }
    }
}
