/*
 * The two ICE roles an agent can take: controlling or controlled.
 */
namespace Ozeki.Network
{
    internal enum ICERole
    {
        Controlling,
        Controlled
    }
}
