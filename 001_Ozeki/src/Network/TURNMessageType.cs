/*
 * TURN message type values. For each method, the response is the request plus 0x0100 and the error
 * response is the request plus 0x0110; for example, Allocate is 0x0003, 0x0103 and 0x0113.
 */
namespace Ozeki.Network
{
    internal enum TURNMessageType
    {
        BindingRequest = 0x0001,
        BindingResponse = 0x0101,
        BindingErrorResponse = 0x0111,

        // 6.2.1. Initial Allocate Request
        AllocateRequest             = 0x0003,
        AllocateResponse            = 0x0103,
        AllocateErrorResponse       = 0x0113,

        // 7.  Refreshing an Allocation
        RefreshRequest              = 0x0004,
        RefreshResponse             = 0x0104,
        RefreshErrorResponse        = 0x0114,

        /// <summary>
        /// Send and Data indications, 0x0016 and 0x0017, have no response or error response values.
        /// </summary>
        SendIndication              = 0x0016,
        DataIndication              = 0x0017,

        // 8. Permission
        CreatePermissionRequest     = 0x0008,
        CreatePermissionResponse    = 0x0108,
        CreatePermissionErrorResponse = 0x0118,

        // 11.  Channels
        ChannelBindRequest          = 0x0009,
        ChannelBindResponse         = 0x0109,
        ChannelBindErrorResponse    = 0x0119
    }
}
