/*
 * Numeric causes for clearing a call; only some values between 0 and 127 are named, and 0 stands
 * for unknown.
 */
namespace Ozeki.VoIP
{
    public enum CauseCodes
    {
        Unknown = 0,
        Unallocated = 1, // higher order codes and lower order codes are not implemented now
        NoRouteToNetwork = 2,
        NoRouteToDestination = 3,
        /// <summary>
        /// Values jump from 3 to 17, and casting an unlisted number such as 16 gives an unnamed
        /// enum value rather than an error.
        /// </summary>
        UserBusy = 17,
        NoUserResponding = 18,
        NoAnswerFromTheUser = 19,
        SubscriberAbsent = 20,
        CallRejected = 21,
        NumberChanged = 22,
        RedirectionToNewDestination = 23,
        NonSelectedUserClearing = 26,
        DestinationOutOfOrder = 27,
        AddressIncomplete = 28,
        FacilityRejected = 29,
        /// <summary>
        /// The remaining codes are listed in ascending order up to 127, so a new named cause
        /// belongs at its numeric position.
        /// </summary>
        NormalUnspecified = 31, // Normal class codes
        NoCircuitAvailable = 34,
        NetworkOutOfOrder = 38,
        TemporaryFailure = 41,
        SwitchingEquipmentCongestion = 42,
        ResourceUnavailable = 47,
        IncomingCallsBarredWithinCUG = 55,
        BearerCapabilityNotAuthorized = 57,
        BearerCapabilityNotAvailable = 58,
        BearerCapabilityNotImplemented = 65,
        OnlyRestrictedDigitalAvailable = 70,
        ServiceNotImplemented = 79,
        UserNotMemberOfCUG = 87,
        IncompatibleDestination = 88,
        RecoveryOfTimerExpiry = 102,
        ProtocolError = 111,
        InterWorkingUnspecified = 127 // others
    }
}
