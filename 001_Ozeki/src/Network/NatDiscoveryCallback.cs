/*
 * Callback type that receives the NatInfo result of a NAT discovery.
 */
namespace Ozeki.Network
{
    public delegate void NatDiscoveryCallback(NatInfo info);
}
