/*
 * Audio capture device: an IAudioControl that is also disposable, with a capture state, its wave
 * format, and events for captured data and level changes.
 */
using Ozeki.Common;
using System;

namespace Ozeki.Media
{
  public interface IWaveIn : IAudioControl, IMedia, IDisposable
  {
    CaptureState State { get; }

    WaveFormat WaveFormat { get; }

    event EventHandler<WaveInDataEventArgs> DataAvailable;

    event EventHandler<GenericEventArgs<float>> LevelChanged;
  }
}
