namespace Ozeki.Network
{
    /// <summary>
    /// Message type field contains message class and protocol Method.
    /// An agent MUST ignore all STUN messages that have a class other than request or indication for a method it not supports.
    /// </summary>
    public enum MessageType
    {
        // 3.4.  Shared Secret Transaction
        SharedSecretRequest         = 0x0002,
        SharedSecretResponse        = 0x0102,
        SharedSecretErrorResponse   = 0x0112,

        // 5.  Binding Discovery transaction
        BindingRequest              = 0x0001,
        BindingResponse             = 0x0101,
        BindingErrorResponse        = 0x0111,

        // 6.2.1. Initial Allocate Request
        AllocateRequest             = 0x0003,
        AllocateResponse            = 0x0103,
        AllocateErrorResponse       = 0x0113,

        // 7.  Refreshing an Allocation
        RefreshRequest              = 0x0004,
        RefreshResponse             = 0x0104,
        RefreshErrorResponse        = 0x0114,

        /// <summary>
        /// Indications carry the 0x0010 class bit. Send is method 0x0006 and Data is method 0x0007,
        /// and neither has a response or error form here.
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
        ChannelBindErrorResponse    = 0x0119,

        /// <summary>
        /// These TCP relay methods are listed as bare method numbers, without response or error
        /// forms.
        /// </summary>
        Connect                     = 0x000A,
        ConnectionBind              = 0x000B,
        ConnectionAttempt           = 0x000C

    }
}
