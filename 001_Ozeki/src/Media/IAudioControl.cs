/*
 * Extends IMedia's Start and Stop with device info, an Initialized flag, volume, mute, a read-only
 * Level, a Stopped event and a ChangeFormat that returns a bool.
 */
using Ozeki.Common;
using System;

namespace Ozeki.Media
{
  public interface IAudioControl : IMedia
  {
    AudioDeviceInfo DeviceInfo { get; }

    bool Initialized { get; }

    float Volume { get; set; }

    float Level { get; }

    bool Muted { get; set; }

    event EventHandler Stopped;

    bool ChangeFormat(WaveFormat waveFormat);
  }
}
