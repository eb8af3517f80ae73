/*
 * These are the states a sent SMS part can report, each with a display name from OzA_NiceTypeName.
 * The values count up from zero in declaration order, so Unknown is zero.
 */
namespace Ozeki.Droid
{
    /// <summary>
    /// What Android reported about a sent SMS part.
    /// </summary>
    public enum OzSMSAndroid_MessageState
    {
        [OzA_NiceTypeName("Unknown")]
        Unknown,
        [OzA_NiceTypeName("Sent")]
        Sent,
        [OzA_NiceTypeName("Generic failure")]
        Failure,
        [OzA_NiceTypeName("Radio off")]
        RadioOFF,
        [OzA_NiceTypeName("Null PDU")]
        NullPDU,
        [OzA_NiceTypeName("No service")]
        NoService,
        [OzA_NiceTypeName("Delivered")]
        Delivered,
        [OzA_NiceTypeName("Delivery canceled")]
        DeliveryCanceled
    }
}
