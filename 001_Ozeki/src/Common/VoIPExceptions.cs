/*
 * VoIP error codes numbered consecutively from 10000 to 10024. They cover validation of the
 * configuration, rules on using lines and calls, loading of native dependencies and resources,
 * creation of the SIP transport, allocation of media channels, and server and remote connection
 * errors.
 */
namespace Ozeki.Common
{
  public enum VoIPExceptions
  {
    LocalAddressCannotBeNull = 10000, // 0x00002710
    MinPortHigherThanMaxPort = 10001, // 0x00002711
    LogFilePath = 10002, // 0x00002712
    InvalidServerDomain = 10003, // 0x00002713
    InvalidServerPort = 10004, // 0x00002714
    PortErrorOnInterface = 10005, // 0x00002715
    LineMustBeRegistered = 10006, // 0x00002716
    CannotLoadNativeDependencies = 10007, // 0x00002717
    CannotLoadResource = 10008, // 0x00002718
    /// <summary>
    /// Codes 10009 to 10012 split SIP transport creation failures by cause: protocol, busy ports, a
    /// generic failure, or an invalid remote address.
    /// </summary>
    CannotCreateSIPTransport_Protocol = 10009, // 0x00002719
    CannotCreateSIPTransport_PortsAreBusy = 10010, // 0x0000271A
    CannotCreateSIPTransport_Generic = 10011, // 0x0000271B
    CannotCreateSIPTransport_InvalidRemoteAddress = 10012, // 0x0000271C
    /// <summary>
    /// The two media channel allocation codes, 10013 and 10018, separate port problems from an
    /// invalid local address.
    /// </summary>
    CannotNotAllocateMediaChannel_Ports = 10013, // 0x0000271D
    UseInnerPhoneLine = 10014, // 0x0000271E
    InvalidExpirationTime = 10015, // 0x0000271F
    UseInnerPhoneCall = 10016, // 0x00002720
    UsernameMustNotContainSpaces = 10017, // 0x00002721
    CannotAllocateMediaChannel_InvalidLocalAddress = 10018, // 0x00002722
    InvalidOutboundProxy = 10019, // 0x00002723
    InvalidKeepAliveInterval = 10020, // 0x00002724
    CannotConnectToRemote = 10021, // 0x00002725
    MustStartServerFirst = 10022, // 0x00002726
    CannotCreateDirectIPPhoneLine = 10023, // 0x00002727
    InvalidTransportInfo = 10024, // 0x00002728
  }
}
