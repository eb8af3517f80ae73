namespace Ozeki.Common
{
  internal enum IPCameraLogCodes
  {
    /// <summary>
    /// The codes start at 90000, which keeps them apart from the VoIP (10000) and license (30000)
    /// ranges.
    /// </summary>
    Debug = 90000, // 0x00015F90
    CameraCreated = 90001, // 0x00015F91
    CameraConnected = 90002, // 0x00015F92
    CameraStarting = 90003, // 0x00015F93
    CameraStarted = 90004, // 0x00015F94
  }
}
