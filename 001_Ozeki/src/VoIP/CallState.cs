/*
 * Call lifecycle states, each with a display name. The values go up in steps of ten from 0 to 170,
 * which leaves gaps between neighbouring states.
 */
namespace Ozeki.VoIP
{
    public enum CallState
    {
        /// <summary>
        /// The attribute holds the readable name shown for each state; for example,
        /// RingingWithEarlyMedia reads as "Ringing with early media".
        /// </summary>
        [OzA_NiceTypeName("Created")]
        Created = 0,

        [OzA_NiceTypeName("Setup")]
        Setup = 10,

        [OzA_NiceTypeName("Error")]
        Error = 20,

        [OzA_NiceTypeName("Ringing")]
        Ringing = 30,

        [OzA_NiceTypeName("Queued")]
        Queued = 40,

        [OzA_NiceTypeName("Ringing with early media")]
        RingingWithEarlyMedia = 50,

        [OzA_NiceTypeName("Forwarding")]
        Forwarding = 60,

        [OzA_NiceTypeName("Answered")]
        Answered = 70,

        [OzA_NiceTypeName("Local held")]
        LocalHeld = 80,

        [OzA_NiceTypeName("Remote held")]
        RemoteHeld = 90,

        [OzA_NiceTypeName("Inactive held")]
        InactiveHeld = 100,

        [OzA_NiceTypeName("Transferring")]
        Transferring = 110,

        [OzA_NiceTypeName("In call")]
        InCall = 120,

        [OzA_NiceTypeName("Completed")]
        Completed = 130,

        [OzA_NiceTypeName("Rejected")]
        Rejected = 140,

        [OzA_NiceTypeName("Cancelled")]
        Cancelled = 150,

        [OzA_NiceTypeName("Busy")]
        Busy = 160,

        [OzA_NiceTypeName("Forwarded")]
        Forwarded = 170,
    }
}
