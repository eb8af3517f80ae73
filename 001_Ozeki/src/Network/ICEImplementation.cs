/*
 * Whether an ICE agent runs a full or lite implementation, or unknown.
 */
namespace Ozeki.Network
{
    internal enum ICEImplementation
    {
        Unknown,
        Full,
        Lite
    }
}
