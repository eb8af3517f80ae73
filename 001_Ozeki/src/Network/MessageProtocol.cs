/*
 * The STUN-family wire protocols a message may belong to.
 */
namespace Ozeki.Network
{
    public enum MessageProtocol
    {
        ClassicSTUN,
        STUN,
        TURN,
        MS_TURN
    }
}
