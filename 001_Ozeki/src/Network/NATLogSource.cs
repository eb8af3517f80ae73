/*
 * Defines numeric log codes for the NAT layer and binds each one to a level and a format string in
 * LogManager. The codes fall in three bands: 400xx for binding lifecycle, keep-alive and address
 * gathering, 402xx for STUN transaction problems, and 404xx for the NAT discovery test states. A
 * caller passes a code and its arguments to LogManager.LogWithCode, and the arguments fill the {n}
 * placeholders in order. The argument order at each call site therefore has to match the format
 * string registered here.
 */
using Ozeki.Common;

namespace Ozeki.Network
{
    public static class NATLogSource
    {
        /// <summary>
        /// Lifecycle, keep-alive and address-gathering codes, numbered in sequence from 40001 to
        /// 40011.
        /// </summary>
        public const int Created = 40001;
        public const int Closed = 40002;
        public const int KeepAliveStart = 40003;
        public const int KeepAliveSend = 40004;
        public const int KeepAliveResponse = 40005;
        public const int KeepAliveStop = 40006;
        public const int GatheringMappedAddress = 40007;
        public const int MappedAddressReceived = 40008;
        public const int MappedAddressNotReceived = 40009;
        public const int AddressChanged = 40010;
        public const int GatheringLocalCandidates = 40011;

        /// <summary>
        /// Transaction problems. ContextLayer logs AlreadyInProgress when a transaction ID repeats.
        /// StunContext logs ErrorResponseReceived, RealmNotReceived and NonceNotReceived while it
        /// handles error responses.
        /// </summary>
        public const int AlreadyInProgress = 40200;
        public const int RealmNotReceived = 40201;
        public const int NonceNotReceived = 40202;
        public const int ErrorResponseReceived = 40203;
        public const int TransactionIdReceived = 40204;
        public const int InvalidSTUNMessage = 40205;

        /// <summary>
        /// Discovery test codes. The test classes log TestStateResponseReceived and StateTimedOut
        /// with the state and a NAT type label, and TestNIReceived with the state only.
        /// </summary>
        public const int TestCreated = 40400;
        public const int StateChanged = 40401;
        public const int StateFinished = 40402;
        public const int NatDiscoveryFinished = 40403;
        public const int TestStateStarted = 40404;
        public const int StateTimedOut = 40405;
        public const int TestStateNoResponseReceived = 40406;
        public const int TestStateNoMappedAddressReceived = 40407;
        public const int TestStateNoChangedAddressReceived = 40408;
        public const int Test1Found = 40409;
        public const int Test1NoNAT = 40410;
        public const int TestStateResponseReceived = 40411;
        public const int TestIST1Success = 40412;
        public const int TestISymmetric = 40413;
        public const int TestNIReceived = 40414;

        /// <summary>
        /// Set only after the last registration. If a call stops partway, the flag stays false and
        /// a later call registers everything again.
        /// </summary>
        private static bool registered = false;
        /// <summary>
        /// Registers all 32 codes on the first call. Once that call completes, later calls return
        /// at once.
        /// </summary>
        public static void RegisterLogCodes()
        {
            if (registered)
                return;

            // Created takes two arguments, the method and the keep-alive flag, in that order.
            LogManager.RegisterLogMessage(LogLevel.Debug, Created, "Created. Method:{0}, KeepAlive:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, Closed, "Closed");

            LogManager.RegisterLogMessage(LogLevel.Info, KeepAliveStart, "Starting keep-alive");
            LogManager.RegisterLogMessage(LogLevel.Info, KeepAliveStop, "Stopping keep-alive");

            LogManager.RegisterLogMessage(LogLevel.Debug, GatheringMappedAddress, "Gathering public address");
            LogManager.RegisterLogMessage(LogLevel.Debug, MappedAddressReceived, "Mapped address received. Address:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warn, MappedAddressNotReceived, "No mapped address received");

            LogManager.RegisterLogMessage(LogLevel.Info, KeepAliveSend, "Sending keep-alive request");
            LogManager.RegisterLogMessage(LogLevel.Info, KeepAliveResponse, "Keep-alive response received");

            LogManager.RegisterLogMessage(LogLevel.Debug, AddressChanged, "External address changed. Old:{0}, New:{1}");

            LogManager.RegisterLogMessage(LogLevel.Debug, GatheringLocalCandidates, "Gathering local candidates");

            // ErrorResponseReceived expects the error code and then the reason phrase, the order
            // StunContext.HandleErrorResponse passes them in.
            LogManager.RegisterLogMessage(LogLevel.Error, AlreadyInProgress, "Context is already in progress");
            LogManager.RegisterLogMessage(LogLevel.Error, ErrorResponseReceived, "Error response received. Code:{0}, Reason:{1}");
            LogManager.RegisterLogMessage(LogLevel.Warn, RealmNotReceived, "No realm received from the STUN/TURN server");
            LogManager.RegisterLogMessage(LogLevel.Warn, NonceNotReceived, "No none received from the STUN/TURN server");
            LogManager.RegisterLogMessage(LogLevel.Warn, InvalidSTUNMessage, "Invalid STUN message. Message:{0}, Ex:{1}");

            LogManager.RegisterLogMessage(LogLevel.Info, TransactionIdReceived, "Packet received from STUN server. TID:{0}");

            LogManager.RegisterLogMessage(LogLevel.Debug, TestCreated, "Created");
            LogManager.RegisterLogMessage(LogLevel.Debug, StateChanged, "State changed to {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, StateFinished, "State finished. State:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, NatDiscoveryFinished, "NAT discovery finished. NATType:{0}, PublicAddress:{1}");

            // These per-state formats take the test state as {0}, and the tests pass their State
            // property there.
            LogManager.RegisterLogMessage(LogLevel.Debug, TestStateStarted, "{0}: started");
            LogManager.RegisterLogMessage(LogLevel.Warn, TestStateNoResponseReceived, "{0}: Invalid or no response received");
            LogManager.RegisterLogMessage(LogLevel.Warn, TestStateNoMappedAddressReceived, "{0}: No mapped address received");

            LogManager.RegisterLogMessage(LogLevel.Info, Test1NoNAT, "{0}: The received mapped address is the local address. No NAT found");
            LogManager.RegisterLogMessage(LogLevel.Info, Test1Found, "Test1: NAT found, further tests required");

            LogManager.RegisterLogMessage(LogLevel.Warn, TestStateNoChangedAddressReceived, "{0}: No changed address received");

            // {1} receives a short text, such as the NAT type the test concluded.
            LogManager.RegisterLogMessage(LogLevel.Info, TestStateResponseReceived, "{0}: Response received, {1}");
            LogManager.RegisterLogMessage(LogLevel.Info, StateTimedOut, "{0}: timed out, {1}");

            LogManager.RegisterLogMessage(LogLevel.Info, TestIST1Success, "{0}: mapped address received. Address:{0}, PrevTestResult:{1}");
            LogManager.RegisterLogMessage(LogLevel.Info, TestISymmetric, "{0}: mapped address is not the same as in prev test, Symmetric NAT");
            LogManager.RegisterLogMessage(LogLevel.Info, TestNIReceived, "{0}: response received, further test required");

            registered = true;
        }
    }
}
