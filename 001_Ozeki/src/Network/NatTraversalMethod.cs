/*
 * How NAT is traversed: not at all, by STUN, by TURN, or by manual settings.
 */
namespace Ozeki.Network
{
    public enum NatTraversalMethod
    {
        None,
        STUN,
        TURN,
        Manual
    }
}
