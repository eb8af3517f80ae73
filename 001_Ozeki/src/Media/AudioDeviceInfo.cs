namespace Ozeki.Media
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Contains information about audio devices.
	/// </summary>
	public class AudioDeviceInfo
	{
		/// <summary>
		/// Identifier of the device used by the PortAudio library.
		/// </summary>
		public string DeviceID { get; internal set; }

		/// <summary>
		/// Unique identifier of the device assigned by its driver.
		/// </summary>
		public string GUID { get; internal set; }

		/// <summary>
		/// Manufacturer name of the device.
		/// </summary>
		public string Manufacturer { get; internal set; }

		/// <summary>
		/// Technical, manufacturer specific definition for label type audio devices.
		/// </summary>
		public short ProductID { get; set; }

		/// <summary>
		/// A numeric reference of the audio driver version.
		/// </summary>
		public int DriverVersion { get; set; }

		/// <summary>
		/// Name of the device.
		/// </summary>
		public string ProductName { get; internal set; }

		/// <summary>
		/// Indicates whether the device is default.
		/// </summary>
		public bool IsDefault { get; internal set; }

		internal List<SupportedWaveFormat> supportedFormats { get; set; }

		/// <summary>
		/// Collection of WaveFormat instances of the device.
		/// Represents the formats the device can possibly use for audio transmission.
		/// </summary>
		public List<WaveFormat> SupportedFormats { get; internal set; }

		/// <summary>
		/// The number of channels.
		/// Possible values:
		/// <para/> 1: mono
		/// <para/> 2: stereo
		/// </summary>
		public short Channels { get; internal set; }

		/// <summary>
		/// Type of the device.
		/// </summary>
		public DeviceType Type { get; internal set; }

		/// <summary>
		/// API type of the device.
		/// </summary>
		public AudioApi AudioApi { get; internal set; }

		/// <summary>
		/// Picks the device's preferred format: 48000 Hz, 16-bit, stereo if listed, otherwise the
		/// last entry in SupportedFormats.
		/// </summary>
		internal WaveFormat GetOptimalWaveFormat()
		{
			// With no known formats a default-constructed WaveFormat is returned rather than null,
			// so callers never receive null here.
			if (SupportedFormats == null || SupportedFormats.Count == 0)
			{
				return new WaveFormat();
			}

			// The first exact match wins; the scan is in the order the SupportedWaveFormats setter
			// filled the list.
			foreach (var format in SupportedFormats)
			{
				if (format.SampleRate == 48000 && format.BitsPerSample == 16 && format.Channels == 2)
				{
					return format;
				}
			}

			// Falls back to the last entry, which is the last matching flag in enum declaration
			// order.
			return SupportedFormats[SupportedFormats.Count - 1];
		}

		/// <summary>
		/// Write-only flag setter that rebuilds both format lists from scratch on every assignment,
		/// so earlier contents are discarded.
		/// </summary>
		internal SupportedWaveFormat SupportedWaveFormats
		{
			set
			{
				this.SupportedFormats = new List<WaveFormat>();

				supportedFormats = new List<SupportedWaveFormat>();
				foreach (var item in Enum.GetValues(typeof(SupportedWaveFormat)))
				{
					// A flag is kept only when all of its bits are set in value. An enum member
					// with value zero always passes this test and is added.
					if ((((SupportedWaveFormat)item) & value) == ((SupportedWaveFormat)item))
					{
						supportedFormats.Add((SupportedWaveFormat)item);

						// The SupportedWaveFormat list and the WaveFormat list are filled in step,
						// so index i refers to the same format in both.
						var fmt = ((SupportedWaveFormat)item).AsWaveFormat();
						this.SupportedFormats.Add(fmt);
					}
				}
			}
		}

		internal PortAudioDeviceInfo LowLevelDeviceInfo { get; set; }

		/// <summary>
		/// Initializes a new instance of the AudioDeviceInfo class.
		/// </summary>
		public AudioDeviceInfo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the AudioDeviceInfo class using the given parameters.
		/// </summary>
		/// <param name="type">Type of the device</param>
		/// <param name="deviceID">Identifier of the device used by the PortAudio library</param>
		/// <param name="productName">Name of the device</param>
		public AudioDeviceInfo(DeviceType type, string deviceID, string productName)
		{
			this.Type = type;
			this.DeviceID = deviceID;
			this.ProductName = productName;
		}

		/// <summary>
		/// Initializes a new instance of the AudioDeviceInfo class using the given parameters.
		/// </summary>
		/// <param name="type">Type of the device</param>
		/// <param name="deviceID">Identifier of the device used by the PortAudio library</param>
		/// <param name="productName">Name of the device</param>
		/// <param name="manufacturer">Manufacturer name</param>
		/// <param name="productID">Manufacturer specific id</param>
		/// <param name="driverVersion">Driver version</param>
		/// <param name="isDefault">Indicates whether the device is the default one</param>
		public AudioDeviceInfo(DeviceType type, string deviceID, string productName, string manufacturer, short productID, int driverVersion, bool isDefault)
		{
			this.Type = type;
			this.DeviceID = deviceID;
			this.ProductName = productName;

			this.Manufacturer = manufacturer;
			this.ProductID = productID;
			this.DriverVersion = driverVersion;

			this.IsDefault = isDefault;
		}

		/// <summary>
		/// Returns with a string contains the information of the given device.
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			return string.Format("{0}", this.ProductName);
		}

		/// <summary>
		/// Checks if two device info instance are identical.
		/// </summary>
		/// <param name="obj">The instance of AudioDeviceInfo used for identical check</param>
		public override bool Equals(object obj)
		{
			var newInfo = obj as AudioDeviceInfo;
			if (newInfo == null)
			{
				return false;
			}

			// String fields are compared with the string operator, so two nulls count as equal.
			if (this.DeviceID != newInfo.DeviceID)
			{
				return false;
			}

			if (this.Manufacturer != newInfo.Manufacturer)
			{
				return false;
			}

			if (this.ProductID != newInfo.ProductID)
			{
				return false;
			}

			if (this.DriverVersion != newInfo.DriverVersion)
			{
				return false;
			}

			if (this.ProductName != newInfo.ProductName)
			{
				return false;
			}

			if (this.Type != newInfo.Type)
			{
				return false;
			}

			return true;
		}
	}
}
