/*
 * Availability of an extension: available, busy, or not found.
 */
namespace Ozeki.VoIP
{
    public enum ExtensionStatus
    {
        Available,
        Busy,
        NotFound
    }
}
