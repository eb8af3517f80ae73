/*
 * Links this GPS connection to the shared OzAndroidGPS singleton. It copies the configured
 * priority, interval and smallest displacement onto the singleton's location request, starts and
 * stops updates on connect and disconnect, and forwards each received fix. Settings are applied at
 * once if the location service is already connected; otherwise they wait for its connected event.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
	[OzA_NiceTypeName("GPS", ShortName = "GPS")]
	[OzA_Icon(
		"GPSTypeIcon.svg",
		Mini16x16 = "GPSTypeIcon.svg"
	)]
	[DataContract(Name = "OzC_GPSAndroid", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "Configure your GPS receiver.")]
	[OzA_Description(
		"GPS receiver forwards GPS data containing coordinates and the number of satellites to OZEKI.",
		Description100 = "GPS receiver forwards GPS data containing coordinates and satellite information to OZEKI."
	)]
	public class OzC_GPSAndroid : OzC_GPSBase
	{
		private void Instance_OnServiceConnected(object sender, EventArgs e)
		{
			// Detaches itself first, so this deferred config push runs once per subscription.
			OzAndroidGPS.Instance.OnServiceConnected -= Instance_OnServiceConnected;
			SetGPSConfig();
		}

		public override void OnDeserializedByOzF2()
		{
			Init();
			base.OnDeserializedByOzF2();
		}

		#region OzC Member

		[OzA_Form("Config", TabPage = "General")]
		public new OzConfigOfGPSAndroid Config
		{
			get => (OzConfigOfGPSAndroid)base.Config;
			set
			{
				base.Config = value;
			}
		}

		protected override void CreateDefaultConfig()
		{
			Config = new OzConfigOfGPSAndroid();
		}

		protected override void ConfigUpdated(OzConf_C conf)
		{
			SetGPSConfig();
		}

		private void SetGPSConfig()
		{
			// With no location request there is nothing to configure, so the settings wait until a
			// later call.
			if (OzAndroidGPS.Instance.LocationRequest == null) { return; }
			OzAndroidGPS.Instance.LocationRequest.SetPriority((int)Config.Priority);
			// Fastest and normal intervals share one value; a 5 second interval gives 5000 ms for
			// both.
			OzAndroidGPS.Instance.LocationRequest.SetFastestInterval((long)Config.Interval.TotalMilliseconds);
			OzAndroidGPS.Instance.LocationRequest.SetInterval((long)Config.Interval.TotalMilliseconds);
			OzAndroidGPS.Instance.LocationRequest.SetSmallestDisplacement(Config.SmallestDisplacement);
			// Start is called again only while connected, so a config change never starts GPS on a
			// disconnected connection.
			if (ConnectionState == OzConnectionState.CONNECTED)
			{
				OzAndroidGPS.Instance.Start();
			}
		}
		public override OzConnectionMode ConnectionMode => OzConnectionMode.ActivePassive;
		#endregion

		#region Connect/Disconnect
		protected override void PerformConnect()
		{
			OzAndroidGPS.Instance.Start();
			// Reports connected right after Start, without waiting for a first fix.
			CallOnConnected();
		}

		protected override void PerformDisconnect()
		{
			OzAndroidGPS.Instance.Stop();
			CallOnDisconnected();
		}
		#endregion

		#region SendGPSData
		private void Instance_OnGPSDataReceived(object sender, OzGPSDataArgs e)
		{
			// Each fix is raised as a typed event and also sent as its ToString text.
			CallGPSDataReceived(e.Data);
			SendGPSData(e.Data.ToString());
		}
		#endregion

		public OzC_GPSAndroid() : base() { }

		protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
		{
			Init();
			PerformInitLoadedOrCreated4(createAction);
		}

		/// <summary>
		/// Subclasses hook in here, since the override above is sealed and runs Init first.
		/// </summary>
		protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
		{
		}

		private void Init()
		{
			// Without a location service, neither settings nor the data handler are hooked up.
			if (OzAndroidGPS.Instance.LocationService == null)
			{
				return;
			}
			if (!OzAndroidGPS.Instance.LocationService.IsConnected)
			{
				OzAndroidGPS.Instance.OnServiceConnected += Instance_OnServiceConnected;
			}
			else
			{
				SetGPSConfig();
			}
			// A loaded connection runs Init twice (OnDeserializedByOzF2 and the init step), so the
			// handler is taken off first: each fix is forwarded once.
			OzAndroidGPS.Instance.OnGPSDataReceived -= Instance_OnGPSDataReceived;
			OzAndroidGPS.Instance.OnGPSDataReceived += Instance_OnGPSDataReceived;
		}

		protected override void SafeDispose()
		{
			if (OzAndroidGPS.Instance != null)
			{
				OzAndroidGPS.Instance.OnServiceConnected -= Instance_OnServiceConnected;
				OzAndroidGPS.Instance.OnGPSDataReceived -= Instance_OnGPSDataReceived;
			}
			base.SafeDispose();
		}
	}
}
