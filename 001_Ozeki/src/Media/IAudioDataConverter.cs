using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Converts audio bytes from InputFormat to OutputFormat.
    /// </summary>
    public interface IAudioDataConverter : IDisposable
    {
        AudioConverterType Type { get; }

        WaveFormat InputFormat { get; }

        WaveFormat OutputFormat { get; }

        bool Disposed { get; }

        byte[] Convert(byte[] data);
    }
}
