using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Builder class for AudioDeviceInfo
    /// </summary>
    public class AudioDeviceInfoBuilder
    {
        /// <summary>
        /// One instance is created per builder, and every setter writes into it.
        /// </summary>
        private AudioDeviceInfo _audioDeviceInfo;

        /// <summary>
        /// Returns a new AudioDeviceInfoBuilder
        /// </summary>
        public AudioDeviceInfoBuilder()
        {
            // Fields that are never set keep the AudioDeviceInfo defaults.
            _audioDeviceInfo = new AudioDeviceInfo();
        }

        /// <summary>
        /// Set device ID of AudioDeviceInfo
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetDeviceId(string deviceID)
        {
            // Each setter returns this, so calls can be chained in any order. A later call for the
            // same field overwrites an earlier one.
            _audioDeviceInfo.DeviceID = deviceID;
            return this;
        }

        /// <summary>
        /// Set GUID of AudioDeviceInfo
        /// </summary>
        /// <param name="guid"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetGuid(string guid)
        {
            _audioDeviceInfo.GUID = guid;
            return this;
        }

        /// <summary>
        /// Set manufacturer of AudioDeviceInfo
        /// </summary>
        /// <param name="manufacturer"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetManufacturer(string manufacturer)
        {
            _audioDeviceInfo.Manufacturer = manufacturer;
            return this;
        }

        /// <summary>
        /// Set product ID of AudioDeviceInfo
        /// </summary>
        /// <param name="productId"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetProductId(short productId)
        {
            // The product ID is taken as a short.
            _audioDeviceInfo.ProductID = productId;
            return this;
        }

        /// <summary>
        /// Set driver version of AudioDeviceInfo
        /// </summary>
        /// <param name="driverVersion"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetDriverVersion(int driverVersion)
        {
            _audioDeviceInfo.DriverVersion = driverVersion;
            return this;
        }
        
        /// <summary>
        /// Set product name of AudioDeviceInfo
        /// </summary>
        /// <param name="productName"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetProductName(string productName)
        {
            _audioDeviceInfo.ProductName = productName;
            return this;
        }

        /// <summary>
        /// Set IsDefault of AudioDeviceInfo
        /// </summary>
        /// <param name="isDefault"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetIsDefault(bool isDefault)
        {
            _audioDeviceInfo.IsDefault = isDefault;
            return this;
        }

        /// <summary>
        /// Set supported formats of AudioDeviceInfo
        /// </summary>
        /// <param name="supportedFormats"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetSupportedFormats(List<SupportedWaveFormat> supportedFormats)
        {
            // Stores the caller's list reference in the supportedFormats field, and the matching
            // WaveFormat list in the SupportedFormats property.
            _audioDeviceInfo.supportedFormats = supportedFormats;
            _audioDeviceInfo.SupportedFormats = supportedFormats.ConvertAll(format => format.AsWaveFormat());
            return this;
        }

        /// <summary>
        /// Set channels of AudioDeviceInfo
        /// </summary>
        /// <param name="channels"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetChannels(short channels)
        {
            // The channel count is taken as a short. No range check is made here.
            _audioDeviceInfo.Channels = channels;
            return this;
        }

        /// <summary>
        /// Set deviceType of AudioDeviceInfo
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetDeviceType(DeviceType deviceType)
        {
            _audioDeviceInfo.Type = deviceType;
            return this;
        }

        /// <summary>
        /// Set audioAPI of AudioDeviceInfo
        /// </summary>
        /// <param name="audioApi"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetAudioApi(AudioApi audioApi)
        {
            _audioDeviceInfo.AudioApi = audioApi;
            return this;
        }

        /// <summary>
        /// Set supportedWaveformat of AudioDeviceInfo
        /// </summary>
        /// <param name="supportedWaveFormat"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetSupportedWaveFormats(SupportedWaveFormat supportedWaveFormat)
        {
            // Sets the single SupportedWaveFormat property, which is separate from the list set by
            // SetSupportedFormats.
            _audioDeviceInfo.SupportedWaveFormats = supportedWaveFormat;
            return this;
        }

        /// <summary>
        /// Set low level device info of AudioDeviceInfo
        /// </summary>
        /// <param name="lowLevelDeviceInfo"></param>
        /// <returns>Returns the AudioDeviceInfoBuilder instance</returns>
        public AudioDeviceInfoBuilder SetLowLevelDeviceInfo(PortAudioDeviceInfo lowLevelDeviceInfo)
        {
            _audioDeviceInfo.LowLevelDeviceInfo = lowLevelDeviceInfo;
            return this;
        }

        /// <summary>
        /// Returns the assembled AudioDeviceInfo
        /// </summary>
        /// <returns>Returns the assembled AudioDeviceInfo</returns>
        public AudioDeviceInfo Build()
        {
            // Returns the same object each time, not a copy. Setter calls after Build change
            // objects already handed out.
            return _audioDeviceInfo;
        }
    }
}
