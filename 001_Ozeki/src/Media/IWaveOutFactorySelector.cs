/*
 * Playback counterpart of IWaveOutFactory in which every operation also takes an AudioApi. Device
 * lists, defaults and device creation are therefore chosen per audio back end.
 */
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IWaveOutFactorySelector
  {
    IWaveOut CreateDevice(
      AudioDeviceInfo deviceInfo,
      AudioApi audio,
      WaveFormat format,
      WaveformParams waveformParams,
      out AudioConverterType converter);

    List<AudioDeviceInfo> GetDevices(AudioApi audioApi);

    AudioDeviceInfo GetDefaultDeviceInfo(AudioApi audioApi);
  }
}
