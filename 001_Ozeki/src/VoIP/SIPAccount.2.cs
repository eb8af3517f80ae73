/*
 * Declares enums shared by the SIP stack: info parameter kinds, message context classes, method
 * types, MIME types, identity header kinds, priorities, and two ranges of numeric log codes for
 * PBX authentication and call management. RegistrarInfo keeps a server name, port and fallback
 * port behind private setters, so other code can only read them.
 */
using System.Xml.Serialization;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    #region Enums and delegates

    /// <summary>
    /// Members get 0 to 3 in declared order, so an unset field reads as Dynamic.
    /// </summary>
    internal enum InfoParamType
    {
        Dynamic,
        Icon,
        Info,
        Card
    }

    public enum MessageContextClass
    {
        /// <summary>
        /// Unknown is 0 and so the default, distinct from None at 1; reordering would change what
        /// an unset field means.
        /// </summary>
        Unknown,
        None,
        VoiceMessage,
        FaxMessage,
        PagerMessage,
        MultimediaMessage,
        TextMessage
    }

    public enum MethodType
    {
        /// <summary>
        /// Extension is 0, so an unset MethodType reads as Extension rather than a named method.
        /// </summary>
        Extension,
        Invite,
        Ack,
        Options,
        Bye,
        Cancel,
        Register
    }

    /// <summary>
    /// Members are numbered from 0 in declared order, so Text_Plain is the default value.
    /// </summary>
    [DoNotObfuscate]
    public enum MimeType
    {
        Text_Plain,
        Text_Html,
        Application_DTMF,
        Application_SDP,
        Application_MsgIsComposing
    }

    public enum PIdentityType
    {
        PAssertedIdentity,
        PPreferredIdentity
    }

    internal enum PriorityEnum
    {
        /// <summary>
        /// OtherPriority is 0, the default, and NonUrgent ends at 4.
        /// </summary>
        OtherPriority,
        Emergency,
        Urgent,
        Normal,
        NonUrgent
    }

    internal enum PBXAuthLogCodes
    {
        /// <summary>
        /// Only the first code is fixed. Each later one adds 1, so GetNonce is 83001 and
        /// InDialogRequest is 83029, and inserting a member shifts every code after it.
        /// </summary>
        AddNonce = 83000,
        GetNonce,
        NonceElapsed,
        GenerateNonce,
        RemoveNonce,
        ResponseSkip,
        RequestSkip,
        Authenticating,
        AuthenticatedSkip,
        InvalidAuth_NoHeader,
        InvalidAuth_NoCredentials,
        InvalidAuth_NoUsername,
        InvalidAuth_NoUri,
        InvalidAuth_NoNonce,
        InvalidAuth_NoRealm,
        InvalidAuth_NoResponse,
        StaleNonce,
        ProcessRequestWithAuthHeader,
        AuthenticationError,
        AuthenticationSucceeded,
        AuthenticationFailed,
        Send401,
        Send407,
        Send403,
        Send503,
        InvalidRequestAuthInfo,
        CannotGetMD5Response,
        ResponsesDoNotMatch,
        ValidResponse,
        InDialogRequest
    }

    public enum PBXLogCodes
    {
        /// <summary>
        /// Codes count up from 83500 and end with CM_DialplanInternalRoute at 83524, clear of the
        /// authentication range 83000–83029.
        /// </summary>
        CM_SessionModeChanged = 83500,
        CM_DefaultRingTimeChanged,
        CM_DialplanProviderChanged,
        CM_DialedNumberEmpty,
        CM_GenerateSessionID,
        CM_MaxDepthReached,
        CM_RoutingCall,
        CM_NoDestinationFound,
        CM_Disconnect,
        CM_LoopDetected,
        CM_NoDestinationGiven,
        CM_NoDialplanDestination,
        CM_CannotCreateCall,
        CM_SessionNotCreated,
        CM_MultipleTransferSessions,
        CM_BlindTransferNotAllowed,
        CM_AttendedTransferNotAllowed,
        CM_PerformAttendedTransfer,
        CM_PerformBlindTransfer,
        CM_PerformRedirection,
        CM_GetDestination,
        CM_DialplanResult,
        CM_Reroute,
        CM_ClientRedirection,
        CM_DialplanInternalRoute,
        /// <summary>
        /// Pinned at 84000, so CM members inserted above it leave it unchanged; only 475 more fit,
        /// 83525 to 83999, before their values would reach 84000.
        /// </summary>
        REG_Received = 84000
    }
    
    ///<summary>
    ///Stores common information about a registrar server
    ///</summary>
    public class RegistrarInfo
    {
        #region Properties

        ///<summary>
        ///Name of the server.
        ///</summary>
        public string ServerName { get; private set; }

        ///<summary>
        ///Port of the server.
        ///</summary>
        public int ServerPort { get; private set; }

        ///<summary>
        ///Fallback port of the server. Used in case of registration failure.
        ///</summary>
        public int ServerFallbackPort { get; private set; }

        #endregion
    }
    #endregion
}
