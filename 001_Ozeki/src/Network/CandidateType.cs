namespace Ozeki.Network
{
    /// <summary>
    /// These are not 0..3: an int cast gives 126, 84, 42 or 0, with Host highest.
    /// </summary>
    internal enum CandidateType
    {
        Host             = 126,  // First address coming from local socket   
        ServerReflexive = 84,    // NAT public address
        PeerReflexive   = 42,    // NAT public address on remote side
        Relay            = 000   // TURN address
    }
}
