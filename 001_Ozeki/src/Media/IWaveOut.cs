/*
 * Audio playback device: a disposable IAudioControl with a playback state and format, byte
 * writing, Reset and level change events.
 */
using Ozeki.Common;
using System;

namespace Ozeki.Media
{
  public interface IWaveOut : IAudioControl, IMedia, IDisposable
  {
    PlaybackState PlaybackState { get; }

    WaveFormat WaveFormat { get; }

    event EventHandler<GenericEventArgs<float>> LevelChanged;

    void Write(byte[] data);

    void Reset();
  }
}
