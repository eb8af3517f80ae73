/*
 * Contact ID event qualifier digits: 1 for a new event, 3 for a restore, 6 for a status report.
 */
namespace Ozeki.VoIP
{
    public enum ContactIdEventQualifier
    {
        [OzA_NiceTypeName("New event")]
        NewEvent = 1,

        [OzA_NiceTypeName("New restore")]
        NewRestore = 3,

        [OzA_NiceTypeName("Status report")]
        StatusReport = 6
    }
}
