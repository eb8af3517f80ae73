using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection for Android Sensors
	/// </summary>
	[OzA_Icon("generic_sensor.svg", Mini16x16="generic_sensor.svg")]
	[DataContract(Name = "OzC_AndroidSensor", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor : OzC_Chat
	{
		private OzAndroidSensorValueListener _listener;
		protected Sensor _sensor;
		SensorEvent _lastEvent;
		private string _accuracy;

		/// <summary>
		/// Generates the name of the connection.
		/// </summary>
		/// <returns>Name of the connection.</returns>
		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}

		/// <summary>
		/// Unit of the measurement.
		/// </summary>
		public virtual string Unit { get { return string.Empty; } }

		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public virtual OzAndroidSensorType SensorType { get { return OzAndroidSensorType.Unknown; } }

		/// <summary>
		/// Gets the sensor's measuring delay. <seealso cref="Android.Hardware.SensorDelay"/>
		/// </summary>
		/// <value>The sensor's measuring delay.</value>
		public OzAndroidSensorDelay MeasuringDelay { get { return Config.Delay; } }

		/// <summary>
		/// Sealed so that subclasses can't skip the sensor lookup or the listener creation; they
		/// extend this step through PerformInitLoadedOrCreated3 instead.
		/// </summary>
		protected override sealed void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			InitSensor();
			// The listener must exist before connecting; RegisterSensorListener silently does
			// nothing while it is null.
			_listener = new OzAndroidSensorValueListener();
			PerformInitLoadedOrCreated3(createAction);
		}

		protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
		{
		}

		/// <summary>
		/// Inits the sensor by the connection.
		/// </summary>
		public virtual void InitSensor()
		{
			// Looked up only once; the base class with an Unknown type never obtains a sensor and
			// so always logs the error.
			if (_sensor == null && SensorType != OzAndroidSensorType.Unknown)
			{
				SensorManager sensorMgr = OzFeatureAndroidSensors.GetSensorManager();
				_sensor = sensorMgr.GetDefaultSensor((Android.Hardware.SensorType)SensorType);
			}
			if (_sensor == null)
			{
				OzLogger.Log(LogSource, LogLevel.ERROR, "Failed to obtain sensor device object.");
			}
		}

		/// <summary>
		/// Handles the on measure event of the sensor.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">SensorEventArgs.</param>
		void _listener_OnMeasure(object sender, OzEventArgs<SensorEvent> e)
		{
			// The event is stored first so that a later "read" request can answer with the latest
			// measurement.
			_lastEvent = e.Item;
			UpdateValue(e.Item);
			string valueMessage = GetValueMessage(e.Item);
			SendNotifications(valueMessage);
		}

		/// <summary>
		/// Updates the value of the property got from android device.
		/// </summary>
		/// <param name="e">The event of sensor.</param>
		protected virtual void UpdateValue(SensorEvent e)
		{
		}

		/// <summary>
		/// Handles the changing accuracy status.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">SensorAccuracyEventArgs.</param>
		void _listener_OnAccuracyStatusChanged(object sender, OzEventArgs<OzAndroidSensorStatus> e)
		{
			// The Android accuracy status is turned into its display name for the details table.
			this.Accuracy = OzA_NiceTypeName.Get(e.Item);
		}

		/// <summary>
		/// Gets or sets the configuration.
		/// </summary>
		/// <value>The configuration.</value>
		[OzA_Form("Config", TabPage = "General")]
		public OzBaseAndroidSensor_Config Config
		{
			get { return (OzBaseAndroidSensor_Config)base.Config; }
			set { base.Config = value; }
		}

		/// <summary>
		/// Creates the default connection configuration.
		/// </summary>
		protected override void CreateDefaultConfig()
		{
			this.Config = new OzBaseAndroidSensor_Config();
		}

		/// <summary>
		/// Performs the connect.
		/// </summary>
		protected override void PerformConnect()
		{
			// Without a sensor device the connection disconnects at once instead of reporting
			// connected.
			if (_sensor == null)
			{
				Disconnect("Failed to obtain sensor device object");
				return;
			}
			RegisterSensorListener();
			CallOnConnected();
		}

		/// <summary>
		/// Registers the sensor listener.
		/// </summary>
		protected virtual void RegisterSensorListener()
		{
			if (_listener == null || _sensor == null)
			{
				return;
			}
			SensorManager sensorMgr = OzFeatureAndroidSensors.GetSensorManager();
			// The handlers are added on every registration; UnRegisterSensorListener removes them,
			// so each connect must be paired with a disconnect or the handlers fire more than
			// once.
			_listener.OnAccuracyStatusChanged += _listener_OnAccuracyStatusChanged;
			_listener.OnMeasure += _listener_OnMeasure;
			// The configured delay is read only here, so a changed Delay takes effect at the next
			// connect.
			sensorMgr.RegisterListener(_listener, _sensor, (SensorDelay)MeasuringDelay);
		}

		/// <summary>
		/// Unregisters the sensor listener.
		/// </summary>
		protected virtual void UnRegisterSensorListener()
		{
			if (_listener == null)
			{
				return;
			}
			_listener.OnAccuracyStatusChanged -= _listener_OnAccuracyStatusChanged;
			_listener.OnMeasure -= _listener_OnMeasure;
			SensorManager sensorMgr = OzFeatureAndroidSensors.GetSensorManager();
			sensorMgr.UnregisterListener(_listener);
		}

		/// <summary>
		/// Performs the disconnect.
		/// </summary>
		protected override void PerformDisconnect()
		{
			UnRegisterSensorListener();
			CallOnDisconnected();
		}

		#region Details
		/// <summary>
		/// ID of the sensor.
		/// </summary>
		/// <value>The identifier.</value>
		[OzA_Details_ControlTable("SensorID", typeof(OzGPC_Label), "Sensor Device", Label = "ID")]
		public string SensorID
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.Id.ToString();
			}

		}

		/// <summary>
		/// The name of the sensor.
		/// </summary>
		[OzA_Details_ControlTable("SensorName", typeof(OzGPC_Label), "Sensor Device", Label = "Name")]
		public string SensorName
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.Name;
			}

		}

		/// <summary>
		/// Gets the vendor.
		/// </summary>
		/// <value>The vendor.</value>
		[OzA_Details_ControlTable("Vendor", typeof(OzGPC_Label), "Sensor Device", Label = "Vendor")]
		public string Vendor
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.Vendor;
			}
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		[OzA_Details_ControlTable("Version", typeof(OzGPC_Label), "Sensor Device", Label = "Version")]
		public string Version
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.Version.ToString();
			}
		}

		/// <summary>
		/// The power of the sensor.
		/// </summary>
		[OzA_Details_ControlTable("SensorPower", typeof(OzGPC_Label), "Sensor Device", Label = "Power")]
		public string SensorPower
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.Power.ToString() + " mA";
			}
		}

		/// <summary>
		/// Gets the resolution.
		/// </summary>
		/// <value>The resolution.</value>
		[OzA_Details_ControlTable("Resolution", typeof(OzGPC_Label), "Sensor Device", Label = "Resolution")]
		public string Resolution
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.Resolution.ToString() + " " + Unit;
			}
		}

		/// <summary>
		/// The maximum range of the sensor.
		/// </summary>
		[OzA_Details_ControlTable("MaxRange", typeof(OzGPC_Label), "Sensor Device", Label = "Maximum Range")]
		public string MaxRange
		{
			get
			{
				if (_sensor == null)
				{
					return string.Empty;
				}
				return _sensor.MaximumRange.ToString()+ " " + Unit;
			}
		}

		/// <summary>
		/// The accuracy of the sensor's measurement.
		/// </summary>
		[OzA_Details_ControlTable("Accuracy", typeof(OzGPC_Label), "Measurement", Label = "Accuracy", Order=2)]
		public string Accuracy
		{
			get
			{
				return _accuracy ?? "NA";
			}
			set
			{
				_accuracy = value;
				CallOnPropertyChanged("Accuracy");
			}
		}
		#endregion

		/// <summary>
		/// Sends the notifications to the device and the eventual subscribers.
		/// </summary>
		protected void SendNotifications(string dataMessage)
		{
			// Nothing is sent unless real-time data is enabled; AutoMessage and the subscribers
			// are then handled independently.
			if (Config.RealTimeMeasurementData)
			{
				if (Config.AutoMessage)
				{
					Out_ToEngine(dataMessage);
				}
				if (PowerHost.HasPower<OzPowerSubscribers>())
				{
					PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(dataMessage);
				}
			}
		}

		/// <summary>
		/// Process in the specified messageDeliveryTask.
		/// </summary>
		/// <param name="messageDeliveryTask">Message delivery task.</param>
		public override OzProcResult In(OzMessageDeliveryTask messageDeliveryTask)
		{
			// System messages are rejected before command handling.
			if (messageDeliveryTask.Message.IsSystemMessage())
			{
				return OzProcResult.Rejected;
			}
			if (handleRead(messageDeliveryTask))
			{
				return OzProcResult.Processed;
			}
			return base.In(messageDeliveryTask);
		}

		private bool handleRead(OzMessageDeliveryTask task)
		{
			// Matching ignores case but not surrounding whitespace, so " read" is passed on to the
			// base handler.
			if (task.Message.Text.ToLowerInvariant() != "read")
			{
				return false;
			}
			// Sent when no measurement has arrived since connecting.
			string responseMsg = "Not Available right now";
			if (_lastEvent != null)
			{
				responseMsg =  GetValueMessage(_lastEvent);
			}
			// The base GetValueMessage returns empty, so no reply is sent, yet the request still
			// counts as processed.
			if (!string.IsNullOrEmpty(responseMsg))
			{
				SendResponse(task, responseMsg);
			}
			return true;
		}

		/// <summary>
		/// Gets the value description message.
		/// </summary>
		/// <returns>The value message.</returns>
		/// <param name="e">The event of sensor.</param>
		protected virtual string GetValueMessage(SensorEvent e)
		{
			return string.Empty;
		}

		/// <summary>
		/// Sends the response.
		/// </summary>
		/// <param name="requestTask">The message delivery task.</param>
		/// <param name="response">The response.</param>
		public void SendResponse(OzMessageDeliveryTask requestTask, string response)
		{
			base.Out_ToEngine(requestTask, response);
		}

		/// <summary>
		/// Returns the help message of the sensor connection.
		/// </summary>
		/// <returns>The help message of the sensor connection.</returns>
		public override string GetHelpMsg()
		{
			return base.GetHelpMsg() + "<B>read</B><BR>\r\n";
		}

		/// <summary>
		/// Creates the subscribers power.
		/// </summary>
		protected override void CreatePowers()
		{
			base.CreatePowers();
			// This power is what lets SendNotifications and GetTabs reach subscribers.
			CreatePower(typeof(OzPowerSubscribers));
		}

		/// <summary>
		/// Provides additional tabs on Monitor.
		/// </summary>
		/// <returns>Additional monitor tabs.</returns>
		/// <param name="r">HTTP request parameters.</param>
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			List<OzProvidedTabPage> tabs = base.GetTabs(r);
			if (PowerHost.HasPower<OzPowerSubscribers>())
			{
				tabs.Add(new OzProvidedTabPage("Subscribers", PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Admin(), "events.svg"));
			}
			return tabs;
		}
	}
}
