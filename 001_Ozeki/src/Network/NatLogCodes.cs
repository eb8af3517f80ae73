/*
 * Numeric log codes for NAT activity, grouped into blocks that start at 40001 for bindings,
 * keep-alive and address gathering, at 40200 for request contexts, and at 40400 for discovery and
 * its tests.
 */
using System.Diagnostics;

namespace Ozeki.Network
{
    public enum NatLogCodes
    {
        #region NAT Info

        /// <summary>
        /// Info codes count up by one; the next free value after GatheringLocalCandidates (40011)
        /// is 40012.
        /// </summary>
        BindingCreated              = 40001,
        BindingClosed               = 40002,
		
        StartKeepAlive              = 40003,
        SendKeepAlive               = 40004,
        KeepAliveReceived           = 40005,
        StopKeepAlive               = 40006,

        GatheringPublicAddress      = 40007,
        MappedAddressReceived       = 40008,
        NoMappedAddressReceived     = 40009,

        ExternalAddressChanged      = 40010,

        //ICE
        GatheringLocalCandidates    = 40011,

        #endregion

        #region NAT Context

        /// <summary>
        /// Context codes open a separate block at 40200, leaving the values in between free.
        /// </summary>
        Context_AlreadyInProgress   = 40200,
        Context_NoRealmReceived     = 40201,
        Context_NoNonceReceived     = 40202,
        Context_ErrorResponse       = 40203,

        /// <summary>
        /// Debug  NAT STUN packet received
        /// </summary>
        StunPacketReceived          = 40204,
        InvalidStunMessage          = 40205,

        #endregion

        #region NAT Discovery

        Discovery_Created           = 40400,
        Discovery_NextState         = 40401,
        Discovery_StateFinished     = 40402,
        Discovery_Finished          = 40403,
        Discovery_TestStarted       = 40404,
        Discovery_TimedOut          = 40405,

        #endregion

        #region  NAT Discovery Test

        /// <summary>
        /// Discovery test codes carry on from 40406 without opening a new block, so a new discovery
        /// code must take 40415 or above to avoid colliding with them.
        /// </summary>
        Discovery_ResponseNull              = 40406,
        Discovery_NoMappedAddress           = 40407,
        Discovery_NoChangedAddress          = 40408,
        Discovery_NatFound                  = 40409,
        Discovery_NoNatFound                = 40410,
        Discovery_ResponseReceived          = 40411,
        Discovery_MappedAddressReceived     = 40412,
        Discovery_MappedAddressNotSame      = 40413,
        Discovery_FurtherTestRequired       = 40414

        #endregion
    }
}
