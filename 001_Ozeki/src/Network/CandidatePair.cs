/*
 * Pairs one local candidate with one remote candidate and carries the pair's check state,
 * validity, nomination and default flags and a pair priority, all set from outside.
 */
namespace Ozeki.Network
{
    class CandidatePair
    {
        public Candidate LocalCandidate { get; set; }
        public Candidate RemoteCandidate { get; set; }
        internal CandidatePairState State { get; set; }
        internal bool IsDefault { get; set; }
        internal bool IsValid { get; set; }
        internal bool IsNominated { get; set; }
        internal double Priority { get; set; } // This priority is used to select one of those pairs at the end

        public CandidatePair() { }
        public CandidatePair(Candidate localCandidate, Candidate remoteCandidate)
        {
            LocalCandidate = localCandidate;
            RemoteCandidate = remoteCandidate;
        }

        public override string ToString()
        {
            // Each candidate prints through its own ToString, as address:port, type and priority;
            // a null candidate prints as empty text.
            return string.Format("Local candidate: {0} | Remote candidate: {1} (#{2})", LocalCandidate, RemoteCandidate, Priority);
        }
    }
}
