/*
 * Lists playback devices and creates an IWaveOut from a device, format and waveform parameters.
 * The chosen converter type comes back through an out argument.
 */
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IWaveOutFactory
  {
    List<AudioDeviceInfo> GetDevices();

    AudioDeviceInfo GetDefaultDeviceInfo();

    IWaveOut CreateDevice(
      AudioDeviceInfo deviceInfo,
      WaveFormat format,
      WaveformParams waveformParams,
      out AudioConverterType converter);
  }
}
