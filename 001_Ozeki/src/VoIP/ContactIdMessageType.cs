/*
 * Contact ID message type values 18 and 98, with their display names.
 */
namespace Ozeki.VoIP
{
    public enum ContactIdMessageType
    {
        [OzA_NiceTypeName("Preferred")]
        Preferred = 18,

        [OzA_NiceTypeName("Optional")]
        Optional = 98
    }
}
