using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// The phone's one microphone, recorded by AndroidAudioInDevice. Android has a single audio
    /// api, so the factory is also its own selector.
    /// </summary>
    class AndroidWaveInFactory : IWaveInFactory, IWaveInFactorySelector
    {
        public List<AudioDeviceInfo> GetDevices()
        {
            return new List<AudioDeviceInfo> { GetDefaultDeviceInfo() };
        }

        /// <summary>
        /// It lists no formats, so the default microphone opens at 8000 Hz 16-bit mono.
        /// </summary>
        public AudioDeviceInfo GetDefaultDeviceInfo()
        {
            return new AudioDeviceInfo(DeviceType.Recording, "microphone", "Phone microphone") { IsDefault = true };
        }

        public IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format)
        {
            return new AndroidAudioInDevice(deviceInfo, format);
        }
    }
}
