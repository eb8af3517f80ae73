/*
 * Gives each media error a fixed integer code, which can be cast to int as the error code of a
 * MediaException.
 */
namespace Ozeki.Common
{
  public enum MediaExceptions
  {
    /// <summary>
    /// Media error codes run from 20000 to 20025; 20008 is not used.
    /// </summary>
    PlaybackDeviceNotStarted = 20000,
    RecordingDeviceNotStarted = 20001,
    VADCreationError = 20002,
    VADDisposedError = 20003,
    InvalidPCMDataForVAD = 20004,
    UnexpectedErrorVAD = 20005,
    AECreationError = 20006,
    AEDisposedError = 20007,
    /// <summary>
    /// Each value is set explicitly, so adding or reordering members never shifts existing codes;
    /// the gap before this member stays open.
    /// </summary>
    SPPCreationError = 20009,
    SPPDisposedError = 20010,
    SourceDestinationFormatErrorSource = 20011,
    SourceDestinationFormatErrorDestination = 20012,
    NullSourceError = 20013,
    NullDestinationError = 20014,
    Connect2HandlersError = 20015,
    InvalidRotateAngle = 20016,
    WaveFormatInvalidFilePath = 20017,
    WaveFormatInvalidFileFormat = 20018,
    VideoFormatNotSupported = 20019,
    NoCapturingDevice = 20020,
    /// <summary>
    /// These two codes concern the DirectShow filter graph on Windows.
    /// </summary>
    DirectShowFilterGraph_ControlNull = 20021,
    DirectShowFilterGraph_NotInitialized = 20022,
    UnsupportedBitsPerSample = 20023,
    MediaFormatIsNull = 20024,
    WaveFormatIsNull = 20025,
  }
}
