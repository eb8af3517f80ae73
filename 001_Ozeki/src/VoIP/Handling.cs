/*
 * Handling values: optional, required, or any other value.
 */
namespace Ozeki.VoIP
{
    internal enum Handling
    {
        Other,
        Optional,
        Required
    }
}
