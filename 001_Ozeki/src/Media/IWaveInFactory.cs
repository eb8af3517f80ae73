/*
 * Lists capture devices, gives the default one, and creates an IWaveIn for a device and format.
 */
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IWaveInFactory
  {
    List<AudioDeviceInfo> GetDevices();

    AudioDeviceInfo GetDefaultDeviceInfo();

    IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format);
  }
}
