/*
 * Runs the ICE side of NAT traversal: it gathers local candidates on demand, keeps
 * server-reflexive and relayed candidates alive, and builds a prioritised check list once the
 * remote agent is known. GetMappedAddress fills the local agent's candidate list through the
 * gatherer and returns no address. Each keep-alive request is recorded in _keepAliveDict under its
 * transaction id, so the matching Finished handler can find the candidate and replace it when the
 * server reports a changed mapping or an allocation mismatch. FormCheckList builds the check list
 * in a fixed order: pair, prioritise, sort, prune, freeze.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Implementation for the ICE method of NAT traversal.
    /// </summary>
    internal class ICEMethod : AbstractTraversalMethod
    {
        internal ICEAgent LocalAgent
        {
            get { return _localAgent; }
            set { _localAgent = value; }
        }

        internal ICEAgent RemoteAgent
        {
            get { return _remoteAgent; }
            set { _remoteAgent = value; }
        }

        private ICEAgent _localAgent;
        private ICEAgent _remoteAgent;

        private readonly CandidateGatherer _candidateGatherer;
        /// <summary>
        /// Maps a keep-alive request's transaction id, as a string, to the candidate it refreshes;
        /// both Finished handlers look the candidate up here by the response's transaction id.
        /// </summary>
        private readonly ConcurrentDictionary<string, Candidate> _keepAliveDict;
        /// <summary>
        /// Caps the number of candidate pairs, not candidates: FormCandidatePairs stops adding
        /// pairs once this many exist.
        /// </summary>
        private int _maxCandidates = 100;
        /// <summary>
        /// Replaced by a fresh list on each FormCandidatePairs call, so it stays null until the
        /// first check list is built.
        /// </summary>
        private List<CandidatePair> _candidatePairs;

        private ILog _logger;

        internal ICEMethod(IPEndPoint localEndPoint, NatTransport transport)
            : base(localEndPoint, transport)
        {

            _logger = LogManager.GetLogger("NAT.ICE." + localEndPoint);
            _localAgent = new ICEAgent() { IsICESupported = true, Implementation = ICEImplementation.Full };
            _candidateGatherer = new CandidateGatherer(localEndPoint);
            // Requests the gatherer produces are sent through this method's own SendRequest, so
            // they use the same transport.
            _candidateGatherer.OnSendRequest += _candidateGatherer_OnSendRequest;
            _keepAliveDict = new ConcurrentDictionary<string, Candidate>();
        }

        void _candidateGatherer_OnSendRequest(object sender, GenericEventArgs<StunContext> e)
        {
           SendRequest(e.Item);
        }

        protected override IPEndPoint GetMappedAddress()
        {
            LogManager.LogWithCode(_logger, 40011);

            // Candidates are gathered only while the list is empty, so repeated calls keep the
            // existing ones; the method returns null in every case.
            if (_localAgent.Candidates.Count == 0)
                _localAgent.Candidates = _candidateGatherer.GatherLocalCandidates();

            return null;
        }

        protected override void DoKeepAlive()
        {
            // Every NAT candidate must be refreshed periodically to
            // ensure that the mappings they represent remain active.

            for (int j = 0; j < _localAgent.Candidates.Count; j++)
            {
                Candidate candidate = _localAgent.Candidates[j];
                switch (candidate.Type)
                {
                    // Host candidates are plain local addresses with no NAT mapping, so there is
                    // nothing to refresh.
                    case CandidateType.Host:
                        continue;
                    case CandidateType.Relay:
                        // The counter grows by KeepAliveInterval on every pass; once it exceeds
                        // LifeTime less KeepAliveInterval/1000 it is reset and a refresh is sent,
                        // so relay refreshes go out less often than keep-alive passes.
                        candidate.RefreshTimer += KeepAliveInterval;
                        int refreshMargin = (int)candidate.LifeTime - (KeepAliveInterval / 1000);
                        if (candidate.RefreshTimer > refreshMargin)
                        {
                            candidate.RefreshTimer = 0;
                            RefreshRequest refreshReq = new RefreshRequest();
                            SendRequest(refreshReq);
                            refreshReq.Finished += RelayKeepAliveReq_OnComplete;
                            // TryAdd keeps the existing entry if the transaction id is already
                            // present.
                            _keepAliveDict.TryAdd(refreshReq.Request.TransactionId.ToString(), candidate);
                        }
                        break;
                    // Server-reflexive candidates get a fresh binding request on every pass.
                    case CandidateType.ServerReflexive:
                        BindingRequest keepAliveReq = new BindingRequest(false);
                        SendRequest(keepAliveReq);
                        keepAliveReq.Finished += ServReflKeepAliveReq_Finished;
                        _keepAliveDict.TryAdd(keepAliveReq.Request.TransactionId.ToString(), candidate);
                        break;
                }
            }
        }

        private void ServReflKeepAliveReq_Finished(object sender, EventArgs e)
        {
            StunContext stunContext = sender as StunContext;
            if (stunContext == null)
                return;

            if (stunContext.Response == null)
                return;

            Candidate candidate;
            // Responses whose transaction id was not recorded by DoKeepAlive are ignored.
            if (_keepAliveDict.TryGetValue(stunContext.Response.TransactionId.ToString(), out candidate) == false)
                return;

            if (e != null)
            {
                if (stunContext.Response == null)
                    return;

                
                IPEndPoint receivedMapAddress = stunContext.MappedAddress;

                if (receivedMapAddress == null)
                    return;

                // Only the IP address is compared, so a mapping that moved to a new port alone
                // keeps the old candidate; a new address replaces it with a server-reflexive
                // candidate built from the reported mapped endpoint.
                if (candidate.TransportAddress.Address.Equals(receivedMapAddress.Address) == false)
                {
                    _localAgent.Candidates.Remove(candidate);
                    IPEndPoint tranpsAddress = new IPEndPoint(receivedMapAddress.Address, receivedMapAddress.Port);
                    Candidate newCandidate = _candidateGatherer.MakeCandidate(tranpsAddress, CandidateType.ServerReflexive);
                    _localAgent.Candidates.Add(newCandidate);
                }
            }
        }

        private void RelayKeepAliveReq_OnComplete(object sender, EventArgs e)
        {
            StunContext stunContext = sender as StunContext;
            if (stunContext == null)
                return;

            if (stunContext.Response == null)
                return;

            Candidate candidate;
            if (_keepAliveDict.TryGetValue(stunContext.Response.TransactionId.ToString(), out candidate) == false)
                return;

            if (e != null)
            {
                StunMessage response = stunContext.Response;
                if (response == null)
                    return;

                // On an AllocationMismatch error the candidate is dropped and relayed candidates
                // are gathered again, which may add more than one.
                if (response.ContainsAttribute(AttributeType.ERROR_CODE) &&
                    ((ErrorCodeAttribute)response.GetAttribute(AttributeType.ERROR_CODE)).ErrorCode == ErrorCode.AllocationMismatch)
                {
                    _localAgent.Candidates.Remove(candidate);
                    List<Candidate> candidates = _candidateGatherer.GatherRelayedCandidates();
                    _localAgent.Candidates.AddRange(candidates);
                }
            }
        }

        private void IceSDPProvider_CreatingSDPMessage(object sender, EventArgs e)
        {
            // Marks the local side as a full ICE agent in the controlling role; the role decides
            // which priority counts as G in ComputePairPriority.
            _localAgent.IsICESupported = true;
            _localAgent.Implementation = ICEImplementation.Full;
            _localAgent.Role = ICERole.Controlling;
        }

        private void IceSDPProvider_PrepareConnection(object sender, GenericEventArgs<ICEAgent> e)
        {
            // The remote agent must be set before FormCheckList runs, because FormCandidatePairs
            // reads its candidates.
            _remoteAgent = e.Item;
            FormCheckList();
        }

        private void FormCheckList()
        {
            // The order matters: priorities must exist before OrderPairs sorts on them, and
            // pruning runs on the sorted list so the earlier of two duplicates is the one kept.
            FormCandidatePairs();
            ComputePairPriority();
            OrderPairs();
            PrunePairs();
            ComputePairStates();
        }

        private void FormCandidatePairs()
        {
            _candidatePairs = new List<CandidatePair>();
            foreach (Candidate localCandidate in _localAgent.Candidates)
            {
                foreach (Candidate remoteCandidate in _remoteAgent.Candidates)
                {
                    // Only candidates of the same component and address family are paired; for
                    // example, 3 local and 2 remote IPv4 candidates of one component give 6 pairs.
                    // Past the cap the loops keep running but add nothing.
                    if (localCandidate.ComponentId == remoteCandidate.ComponentId)
                    {
                        if (localCandidate.TransportAddress.AddressFamily == remoteCandidate.TransportAddress.AddressFamily)
                        {
                            CandidatePair candidatePair = new CandidatePair(localCandidate, remoteCandidate);
                            if (_candidatePairs.Count < _maxCandidates)
                            {
                                _candidatePairs.Add(candidatePair);
                            }
                        }
                    }
                }
            }
        }

        private void ComputePairPriority()
        {
            foreach (CandidatePair candidatePair in _candidatePairs)
            {
                // G is the controlling agent's candidate priority and D the controlled agent's:
                // when local is Controlling, G is local and D is remote; when Controlled, the
                // reverse.
                int G = _localAgent.Role == ICERole.Controlling
                    ? candidatePair.LocalCandidate.Priority
                    : candidatePair.RemoteCandidate.Priority;
                int D = _localAgent.Role == ICERole.Controlled
                    ? candidatePair.LocalCandidate.Priority
                    : candidatePair.RemoteCandidate.Priority;
                int c = G > D ? 1 : 0;

                // The value is a double: 2^32 times the smaller priority, plus twice the larger,
                // plus 1 when G is higher. For example, G=100 and D=50 give 50*4294967296 + 200 +
                // 1 = 214748365001, so the smaller priority dominates the ordering.
                candidatePair.Priority = (System.Math.Pow(2, 32))*System.Math.Min(G, D) + 2.0*System.Math.Max(G, D) + c;
            }
        }

        private void OrderPairs()
        {
            // The comparison arguments are swapped so the list ends up with the highest priority
            // first.
            _candidatePairs.Sort((p1, p2) => p2.Priority.CompareTo(p1.Priority));
        }

        private void PrunePairs()
        {
            foreach (CandidatePair candidatePair in _candidatePairs)
            {
                if (candidatePair.LocalCandidate.Type == CandidateType.ServerReflexive)
                {
                    // Server reflexive candidates are replaced by their base, since checks are
                    // sent from the local socket. The pair gets its own copy, so the shared
                    // candidate keeps its mapped address for the keep-alives.
                    var reflexive = candidatePair.LocalCandidate;
                    candidatePair.LocalCandidate = new Candidate
                    {
                        Foundation = reflexive.Foundation,
                        Type = reflexive.Type,
                        Base = reflexive.Base,
                        TransportAddress = reflexive.Base,
                        Priority = reflexive.Priority,
                        ComponentId = reflexive.ComponentId,
                        IsDefault = reflexive.IsDefault,
                    };
                }
            }

            for (int i = 0; i < _candidatePairs.Count; i++)
            {
                for (int j = i + 1; j < _candidatePairs.Count; j++)
                {
                    // Pairs count as duplicates only when both candidates are the same objects;
                    // the later one is removed and j is stepped back so the element shifted into
                    // slot j is still examined.
                    if (ReferenceEquals(_candidatePairs[i].LocalCandidate, _candidatePairs[j].LocalCandidate) &&
                        ReferenceEquals(_candidatePairs[i].RemoteCandidate, _candidatePairs[j].RemoteCandidate))
                    {
                        _candidatePairs.Remove(_candidatePairs[j]);
                        j--;
                    }
                }
            }
        }

        private void ComputePairStates()
        {
            foreach (CandidatePair candidatePair in _candidatePairs)
            {
                // Every pair starts in the Frozen state.
                candidatePair.State = CandidatePairState.Frozen;
            }

        }
    }
}
