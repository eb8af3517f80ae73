/*
 * Same three capture operations as IWaveInFactory; unlike the output selector, none of them takes
 * an audio API.
 */
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IWaveInFactorySelector
  {
    IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format);

    List<AudioDeviceInfo> GetDevices();

    AudioDeviceInfo GetDefaultDeviceInfo();
  }
}
