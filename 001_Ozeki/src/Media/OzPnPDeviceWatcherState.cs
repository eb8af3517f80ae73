namespace Ozeki.Media
{
  /// <summary>
  /// What happened to a plug-and-play audio device.
  /// </summary>
  public enum OzPnPDeviceWatcherState
  {
    DEVICE_CONNECTED,
    DEVICE_DISCONNECTED,
  }
}
