/*
 * Registers text templates for numeric network log codes with LogManager. The templates take
 * positional {n} arguments. Registration runs once, guarded by a static flag. Two internal classes
 * hold the code values: NetworkTransportFactoryLogCodes for the transport factory and
 * NetworkTransportLogCodes for individual transports.
 */
using Ozeki;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Keyword for network-related log messages.
    /// </summary>
    public static class NetworkLogSource
    {
        /// <summary>
        /// Set only after every template has been registered, so a failure partway through leaves
        /// it false and the next call starts again from the first template.
        /// </summary>
        private static bool registered;

        /// <summary>
        /// Registers log codes with their templates through lazy initialization.
        /// </summary>
        public static void RegisterLogCodes()
        {
            // Later calls do nothing once registration has completed.
            if (registered)
                return;

            // Information
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportFactoryLogCodes.LocalAddress,
                "Transport factory created. LocalAddress:{0}");
            // The level given in each call is the level recorded for that message, regardless of
            // the section comments in the code classes.
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportFactoryLogCodes.StartListeningSuccess,
                "Started listening on port {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.StartListeningFailed,
                "Cannot listen on port {0}. Message:{1}");
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportFactoryLogCodes.StopListeningSuccess,
                "Stopped listening on port {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.StopListeningFailed,
                "Cannot stop listening, port is not listened. Port:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.StopListeningEx,
                "Cannot stop listening. Ex:{0}");

            // The argument order is address first, then port.
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.CannotCreateTransportNotResolveIPEndpoint,
                "Cannot create transport. Could not resolve IP endpoint. Address:{0}, Port:{1}");
            // This template has the same text as CannotCreateTransportPortInUse, but it is
            // registered at Warning level and also takes an exception argument.
            LogManager.RegisterLogMessage(LogLevel.Warning, NetworkTransportFactoryLogCodes.CannotCreateTransportPortAlreadyUsed,
                "Cannot create transport. Port is already in use. Port:{0}, Ex:{1}");
            // The two arguments fill the lower and upper ends of the port range in that order.
            LogManager.RegisterLogMessage(LogLevel.Warning, NetworkTransportFactoryLogCodes.CannotCreateTransportAllPortsInUse,
                "Cannot create transport. All ports are in use. PortRange:{0}-{1}");
            // This is the Error-level variant with the port as its only argument.
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.CannotCreateTransportPortInUse,
                "Cannot create transport. Port is already in use. Port:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.ReceiveOperationFailed, "ReceiveOperation exception. Ex:{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportFactoryLogCodes.ListenedPortNewConnectionAccepted,
                "New client connected. Local:{0}, Address:{1}, Port:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, NetworkTransportFactoryLogCodes.UnexpectedErrorOccured,
                "Unexpected error has occurred. Ex:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportFactoryLogCodes.CannotResolveIPEndpoint,
                "Cannot resolve IP endpoint host:{0} port:{1}");
            
            // Transport-level templates start here and use the codes from
            // NetworkTransportLogCodes.
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportLogCodes.TransportCreated, "Transport created. Protocol:{0}");
            // The constant name is used as it stands; the message is about failing to resolve the
            // remote endpoint before connecting.
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportConnectCannotXolveEndPoint, "Cannot connect to remote host. Cannot resolve IP endpoint. Address:{0}, Port:{1}");
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportLogCodes.TransportConnected, "Connected to remote host. Address:{0}, Port:{1}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportConnectFailed, "Cannot connect to remote host. Address:{0}, Port:{1}, Ex:{2}");
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportLogCodes.TransportClosed, "Transport closed");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportCloseError, "Cannot close transport. Ex:{0}");
            // The data sent, sent-result and received messages are registered at Debug level, so
            // they appear only when Debug logging is enabled.
            LogManager.RegisterLogMessage(LogLevel.Debug, NetworkTransportLogCodes.DataSent, "Data sent: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, NetworkTransportLogCodes.DataSentResult, "Transferred bytes:{0}, Result: {1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, NetworkTransportLogCodes.DataReceived, "Data received: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.DataReceiveException, "Exception occured during receive: {0}");
            // Both send refusals are Warning level: one is for a closed transport, the other for
            // one that is not connected.
            LogManager.RegisterLogMessage(LogLevel.Warning, NetworkTransportLogCodes.TransportAlreadyClosed, "Cannot send data, transport is already closed");
            LogManager.RegisterLogMessage(LogLevel.Warning, NetworkTransportLogCodes.DataSendToClosedTransport, "Cannot send data, transport is not connected");
            LogManager.RegisterLogMessage(LogLevel.Warning, NetworkTransportLogCodes.DataSendFailed, "Send operation failed. Transferred:{0}, Result:{1}");

            // Certificate validation outcomes use the separate 10300 series.
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportInvalidServerCertificate,
                "Connection failed. The remote certificate is invalid according to the validation procedure. Address:{0}, Port:{1}");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportServerNameMismatch,
                "ServerCertificateValidation result: Server name mismatch. End communication");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportServerCertNotAvailable,
                "ServerCertificateValidation result: Server certificate not available. End communication");
            LogManager.RegisterLogMessage(LogLevel.Error, NetworkTransportLogCodes.TransportServerCertValidationFailed,
                "ServerCertificateValidation result: Server certificate validation failed. End communication");
            LogManager.RegisterLogMessage(LogLevel.Info, NetworkTransportLogCodes.TransportServerCertAuthSuccess,
                "ServerCertificateValidation result: Server authentication succeeded");
            // The flag is set only here, after the last template has been registered.
            registered = true;
        }
    }

    /// <summary>
    /// The factory codes cover 10100–10113 with no gaps or repeats. Declaration order differs from
    /// numeric order, and this range does not overlap the transport codes.
    /// </summary>
    internal static class NetworkTransportFactoryLogCodes
    {
        // Information
        public const int LocalAddress = 10100;
        /// <summary>
        /// The values are the keys the templates are registered under, so changing a number changes
        /// which message a logged code resolves to.
        /// </summary>
        public const int StartListeningSuccess = 10101;
        public const int StartListeningFailed = 10102;
        public const int StopListeningSuccess = 10103;
        public const int StopListeningFailed = 10104;
        public const int StopListeningEx = 10105;

        // Error 
        public const int CannotCreateTransportNotResolveIPEndpoint = 10107;

        // critical 
        public const int CannotCreateTransportPortAlreadyUsed = 10106;

        // warning
        public const int CannotCreateTransportAllPortsInUse = 10109;
        /// <summary>
        /// Paired with the Error-level "port is already in use" template, while 10106 is paired
        /// with the Warning-level template that takes an exception.
        /// </summary>
        public const int CannotCreateTransportPortInUse = 10108;

        // analysis required critical 
        public const int ReceiveOperationFailed = 10111;
        /// <summary>
        /// The template takes the local address, then the remote address and port.
        /// </summary>
        public const int ListenedPortNewConnectionAccepted = 10110;
        public const int UnexpectedErrorOccured = 10112;

        /// <summary>
        /// Registered at Error level with the host and port as arguments.
        /// </summary>
        public const int CannotResolveIPEndpoint = 10113;
    }

    /// <summary>
    /// The transport codes cover 10000–10012 and 10300–10304. Each value appears once and none
    /// falls in the factory range.
    /// </summary>
    internal static class NetworkTransportLogCodes
    {
        // Information
        public const int TransportCreated = 10000;

        // Error
        public const int TransportConnectCannotXolveEndPoint = 10003;

        //Information
        public const int TransportConnected = 10001;

        // Error
        public const int TransportConnectFailed = 10002;

        //Information
        public const int TransportClosed = 10006;
        // Error
        public const int TransportCloseError = 10007;

        // Debug
        public const int DataSent = 10008;
        /// <summary>
        /// 10009 sits between DataSent and DataSentResult numerically but is declared further down
        /// as DataSendFailed.
        /// </summary>
        public const int DataSentResult = 10010;

        /// <summary>
        /// The received-data and receive-exception messages are registered at Debug and Error
        /// levels respectively.
        /// </summary>
        public const int DataReceived = 10011;
        public const int DataReceiveException = 10012;

        // critical
        public const int TransportAlreadyClosed = 10005;
        /// <summary>
        /// 10004 is the not-connected refusal and 10005 the already-closed one; both are registered
        /// at Warning level.
        /// </summary>
        public const int DataSendToClosedTransport = 10004;

        // analysis required critical 
        public const int DataSendFailed = 10009;

        // network error
        public const int TransportInvalidServerCertificate = 10300;
        /// <summary>
        /// The certificate codes 10301–10303 end the communication and 10304 reports success.
        /// </summary>
        public const int TransportServerNameMismatch = 10301;
        public const int TransportServerCertNotAvailable = 10302;
        public const int TransportServerCertValidationFailed = 10303;
        public const int TransportServerCertAuthSuccess = 10304;
    }
}
