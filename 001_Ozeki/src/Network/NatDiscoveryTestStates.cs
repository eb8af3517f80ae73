namespace Ozeki.Network
{
    /// <summary>
    /// These are the steps of the classic discovery tests. Test II has separate states for the
    /// no-NAT and NAT branches.
    /// </summary>
    public enum NatDiscoveryTestStates
    {
        Init,
        TestI,
        TestIINoNat,
        TestIINat,
        TestIRound2,
        TestIII,
        Finished
    }
}
