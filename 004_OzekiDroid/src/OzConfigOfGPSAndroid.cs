/*
 * Holds the GPS connection's serialized settings, all shown on its General tab: update interval,
 * minimum displacement and location priority. Each setter stores the value and raises a
 * property-changed notification only when the value differs from the current one, so reassigning
 * an equal value is silent.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
	[DataContract(Name = "OzConfigOfGPSAndroid", Namespace = "Ozeki.Android")]
	[OzA_FormHeader(DescriptionLabel = "Configure your GPS receiver.")]
	public class OzConfigOfGPSAndroid : OzConf_C_MeasureDevice
	{
		private TimeSpan _interval;

		[DataMember]
		[OzA_Form("Interval", Label = "Interval", GroupBox = "GPS configuration", TabPage = "General",
			 Description = "Set the desired interval for active location updates.",
			 Popup = "The location client will actively try to obtain location updates for your application at this interval, " +
			 "so it has a direct influence on the amount of power used by your application.")]
		public TimeSpan Interval
		{
			get => _interval;
			set
			{
				if (_interval != value) { _interval = value; CallOnPropertyChanged("Interval"); }
			}
		}

		/// <summary>
		/// Measured in meters; the form picker limits it to 0 through int.MaxValue, and 0 sets no
		/// minimum movement between updates.
		/// </summary>
		private float _smallestDisplacement;
		[DataMember]
		[OzA_Form("SmallestDisplacement", Type = typeof(OzGPC_NumberPickerDouble), InitParameters = new object[] { 0, 0, int.MaxValue }, Label = "Displacement", GroupBox = "GPS configuration", TabPage = "General",
			 Description = "Set the minimum displacement between location updates in meters.", After = "meters",
			 Popup = "The smallest displacement in meters the user must move between location updates.")]
		public float SmallestDisplacement
		{
			get => _smallestDisplacement;
			set
			{
				if (_smallestDisplacement != value) { _smallestDisplacement = value; CallOnPropertyChanged("SmallestDisplacement"); }
			}
		}

		private OzGPSPriortity _priority;

		[DataMember]
		[OzA_Form("Priority", GroupBox = "GPS configuration", TabPage = "General",
			Description = "The priority of the request is a strong hint to the device for which location sources to use. "+
			"For example, High accuracy is more likely to use GPS, and Balanced power accuracy is more likely to use WIFI & Cell tower positioning.",
			Popup = "Set the priority of the request.", CSSStyle = "width: 162px;")]
		public OzGPSPriortity Priority
		{
			get => _priority;
			set
			{
				if (_priority != value) { _priority = value; CallOnPropertyChanged("Priority"); }
			}
		}

		/// <summary>
		/// Defaults go through the setters. Interval changes from zero to 5 s and Priority from 0
		/// to 100, so both raise notifications, while SmallestDisplacement stays 0f and raises
		/// none.
		/// </summary>
		public OzConfigOfGPSAndroid() : base()
		{
			Interval = TimeSpan.FromSeconds(5);
			SmallestDisplacement = 0;
			Priority = OzGPSPriortity.PriorityHighAccuracy;
		}

		/// <summary>
		/// Member values are cast to int and passed straight to the location request's SetPriority,
		/// so they must remain codes that this call accepts.
		/// </summary>
		public enum OzGPSPriortity
		{
			[OzA_NiceTypeName("High accuracy")]
			PriorityHighAccuracy = 100,
			[OzA_NiceTypeName("Balanced power accuracy")]
			PriorityBalancedPowerAccuracy = 102,
			[OzA_NiceTypeName("Low power")]
			PriorityLowPower = 104,
		}
	}
}
