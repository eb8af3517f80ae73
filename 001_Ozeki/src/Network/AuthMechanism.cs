/*
 * Names the two STUN credential mechanisms, long-term and short-term.
 */
namespace Ozeki.Network
{
    internal enum AuthMechanism
    {
        Long_Term_Credentials = 0,
        Short_Term_Credentials = 1,
    }
}
