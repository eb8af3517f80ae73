using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// The phone's voice-call output, played by AndroidAudioOutDevice. Android has a single audio
    /// api, so the factory is also its own selector and ignores the api asked for.
    /// </summary>
    class AndroidWaveOutFactory : IWaveOutFactory, IWaveOutFactorySelector
    {
        public List<AudioDeviceInfo> GetDevices()
        {
            return new List<AudioDeviceInfo> { GetDefaultDeviceInfo() };
        }

        /// <summary>
        /// It lists no formats, so the default speaker opens at 8000 Hz 16-bit mono.
        /// </summary>
        public AudioDeviceInfo GetDefaultDeviceInfo()
        {
            return new AudioDeviceInfo(DeviceType.Playback, "speaker", "Phone speaker") { IsDefault = true };
        }

        /// <summary>
        /// The device plays 16-bit PCM in the format asked for, so no conversion is needed.
        /// </summary>
        public IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter)
        {
            converter = AudioConverterType.No;
            return new AndroidAudioOutDevice(deviceInfo, format);
        }

        public IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, AudioApi audio, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter)
        {
            return CreateDevice(deviceInfo, format, waveformParams, out converter);
        }

        public List<AudioDeviceInfo> GetDevices(AudioApi audioApi)
        {
            return GetDevices();
        }

        public AudioDeviceInfo GetDefaultDeviceInfo(AudioApi audioApi)
        {
            return GetDefaultDeviceInfo();
        }
    }
}
