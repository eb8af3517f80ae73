using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Ozeki;

namespace Ozeki.Droid
{
    /// <summary>
    /// Android Orientation Sensors. Use it to measure your Android device's orientation.
    /// </summary>
    /// <remarks>The Android platform provides two sensors that let you determine the position of a device: the geomagnetic field sensor and the accelerometer.
    /// The OrientationSensor reads the geomagnetic field sensor and accelerometer and computes the orientation of a device.</remarks>  
    [OzA_FormHeader(DescriptionLabel = "Configure your Android orientation sensors.")]
    [OzA_Description("The Android platform provides two sensors that let you determine the position of a device: the geomagnetic field sensor and the accelerometer.\r\n        Android Orientation Sensor forwards device orientation and movement data to OZEKI.", Description100 = "Android Orientation Sensor forwards device orientation and movement data to OZEKI.")]
    [OzA_NiceTypeName("Orientation sensor")]
    [OzA_Icon("GyroControllerMPU6050TypeIcon.svg")]
    [DataContract(Name = "OzC_OrientationSensorAndroid", Namespace = "Ozeki.Android")]
    public class OzC_OrientationSensorAndroid : OzC_Chat, IOzTestFormProvider
    {
        //Sentences:
        static readonly string[] orientationPatterns = new string[] {
            "orientation",
            "gyroscope"
        };

        //Variables:
        private long lastAccelUpdate;
        /// <summary>
        /// Both timestamps start at 0, so the first qualifying event always passes. They use the
        /// unit of the sensor timestamps, which the checks divide by 1,000,000 to compare against
        /// milliseconds, i.e. nanoseconds.
        /// </summary>
        private long lastOrientationUpdate;

        /// <summary>
        /// This stays null until the first orientation event passes the interval check. The detail
        /// properties show "Unknown" until then.
        /// </summary>
        OzOrientationData_Android _orientation;

        /// <summary>
        /// Creates a generated unique name for a managed type.
        /// </summary>
        /// <param name="t">The type of the managed object.</param>
        /// <returns>A nice type name.</returns>
        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }
        /// <summary>
        /// Stores the device's rotation angles. Angles are in degrees.
        /// </summary>
        public OzOrientationData_Android Orientation
        {
            get { return _orientation; }
            // Change notifications are raised for the three display properties that read this
            // value, not for "Orientation" itself.
            set { _orientation = value; CallOnPropertyChanged("Azimuth"); CallOnPropertyChanged("Pitch"); CallOnPropertyChanged("Roll"); }
        }


        #region Initial
        /// <summary>
        /// Creates an Android Orientation sensor object.
        /// </summary>
        public OzC_OrientationSensorAndroid()
        {
            Init();
        }

        void Init()
        {
            // This subscribes to the shared sensor singleton when the object is created, whether
            // or not it is connected. The handlers do nothing while Config is null. SafeDispose
            // detaches them.
            OzAndroidOrientationSensor.Instance.OnAccelerationChanged += Instance_OnAccelerationChanged;
            OzAndroidOrientationSensor.Instance.OnOrientationChanged += Instance_OnOrientationChanged;
        }

        void Instance_OnAccelerationChanged(object sender, OzAccelerationSensorArgs e)
        {
            // If config is not set
            if (this.Config == null)
            {
                return;
            }

            // If Acceleration and Accuracy are over the specified Thresholds
            if (e.Acceleration > this.Config.ThresholdAccel && e.Accuracy != SensorStatus.NoContact)
            {
                // This is reached only when acceleration is above the threshold and the accuracy
                // is not NoContact. For example, IntervalAccel 2 gives 2000 ms. The long division
                // below truncates to whole milliseconds, and because the test is strict, a gap of
                // exactly 2000 ms does not fire.
                double t = TimeSpan.FromSeconds(this.Config.IntervalAccel).TotalMilliseconds;

                // Event should be fired based on the specified interval
                if (Math.Abs(e.Timestamp - lastAccelUpdate) / 1000000 > t)
                {
                    // The timestamp moves only when an event is reported, so the interval counts
                    // from the last report, not from the last sample.
                    lastAccelUpdate = e.Timestamp;
                    this.CallOnMovementDetected(e);
                    this.SendMovementDetected(e);
                    OzLogger.Log(LogSource, LogLevel.Message, "Device movement detected. Acceleration: " + e.Acceleration.ToString() + ", Accuracy: " + e.Accuracy.ToString());
                }
            }
        }

        void Instance_OnOrientationChanged(object sender, OzOrientationSensorArgs e)
        {
            // If config is not set
            if (this.Config == null)
            {
                return;
            }
            // Same throttle as for acceleration. The Orientation setter, and its property-change
            // notifications, run at most once per IntervalOrientation seconds.
            double t = TimeSpan.FromSeconds(this.Config.IntervalOrientation).TotalMilliseconds;

            // If specified time is gone since the last orientation data was sent
            if (Math.Abs(e.Data.Timestamp - lastOrientationUpdate) / 1000000 > t)
            {
                lastOrientationUpdate = e.Data.Timestamp;
                this.Orientation = e.Data;
            }
        }

        public override void OnDeserializedByOzF2()
        {
            base.OnDeserializedByOzF2();

            this.Init();
        }
        /// <summary>
        /// Clear when the object disposing.
        /// </summary>
        protected override void SafeDispose()
        {
            // The singleton is checked for null before detaching, so disposal does not depend on
            // the sensor still existing.
            if (OzAndroidOrientationSensor.Instance != null)
            {
                OzAndroidOrientationSensor.Instance.OnAccelerationChanged -= Instance_OnAccelerationChanged;
                OzAndroidOrientationSensor.Instance.OnOrientationChanged -= Instance_OnOrientationChanged;
            }

            base.SafeDispose();
        }
        #endregion


        #region Configs
        /// <summary>
        /// The specific configuration.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConf_OrientationSensor Config
        {
            // The explicit cast throws if base.Config holds another type. CreateDefaultConfig
            // installs an OzConf_OrientationSensor.
            get { return (OzConf_OrientationSensor)base.Config; }
            set
            {
                base.Config = value;
            }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_OrientationSensor();
        }
        #endregion

        
        #region Connect and Disconnect
        /// <summary>
        /// Chat mode
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Chat;
            }
        }

        /// <summary>
        /// Connection.
        /// </summary>
        protected override void PerformConnect()
        {
            // The handlers were attached in Init, so events start arriving here as soon as the
            // shared sensor starts.
            OzAndroidOrientationSensor.Instance.Start();

            // Call Connect
            CallOnConnected();
        }

        /// <summary>
        /// Disconnect.
        /// </summary>
        protected override void PerformDisconnect()
        {
            OzAndroidOrientationSensor.Instance.Stop();
            
            // Call Disconnect
            CallOnDisconnected();
        }

        #endregion

        #region Show on Details Page
        [OzA_Details_ControlTable(Name = "Azimuth", Label = "Azimuth (-z axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Azimuth
        {
            get
            {
                if (this.Orientation != null)
                {
                    // "N6" gives six decimals with group separators in the current culture, e.g.
                    // 12.5 becomes "12.500000°".
                    return this.Orientation.Azimuth.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }
        [OzA_Details_ControlTable(Name = "Pitch", Label = "Pitch (x axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Pitch
        {
            get
            {
                if (this.Orientation != null)
                {
                    return this.Orientation.Pitch.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }
        [OzA_Details_ControlTable(Name = "Roll", Label = "Roll (y axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Roll
        {
            get
            {
                if (this.Orientation != null)
                {
                    return this.Orientation.Roll.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }
        #endregion

        #region Chat methods
        /// <summary>
        /// An event which is triggered when the device has been moved.
        /// </summary>
        public event EventHandler<OzAccelerationSensorArgs> OnMovementdetected;
        private void CallOnMovementDetected(OzAccelerationSensorArgs args)
        {
            OnMovementdetected.Raise(this, args);
        }

        /// <summary>
        /// Receive messages from other endpoints. Use it if you want to get the orientation information only.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages stop here with Undefined and are not passed to the base handler.
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Undefined;
            }

            // The patterns are applied as regular expressions against the whole text, so "show
            // orientation please" matches. A new pattern containing regex metacharacters would be
            // read as a regex.
            string text = task.Message.Text.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            foreach (var actPattern in orientationPatterns)
            {
                var match = Regex.Match(text, actPattern, RegexOptions.IgnoreCase |
                    RegexOptions.CultureInvariant);

                if (match.Success)
                {
                    SendOrientation(task);
                    return OzProcResult.Processed;
                }
            }
            // Text matching neither word falls through to the base chat handling.
            return base.In(task);
        }

        /// <summary>
        /// Sends the orientation message to the message's sender.
        /// </summary>
        private void SendOrientation(OzMessageDeliveryTask task)
        {
            StringBuilder sb = new StringBuilder();
            // This reply breaks lines with <BR>, while the movement message uses plain CRLF.
            sb.Append("Device Orientation<BR>\r\n----------------------------");
            OzOrientationData_Android orientation = this.Orientation;
            sb.Append("<BR>\r\nAzimuth: " + (orientation != null ? orientation.Azimuth.ToString() : "Unknown"));
            sb.Append("<BR>\r\nPitch: " + (orientation != null ? orientation.Pitch.ToString() : "Unknown"));
            sb.Append("<BR>\r\nRoll: " + (orientation != null ? orientation.Roll.ToString() : "Unknown"));
            sb.Append("<BR>\r\n----------------------------<BR>\r\n");
            sb.Append(OzDateTime.Now.ToString());
            this.Out_ToEngine(task, sb.ToString());
        }

        /// <summary>
        /// Sends movement message to the subscribers.
        /// </summary>
        private void SendMovementDetected(OzAccelerationSensorArgs args)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Android device movement detected");
            sb.Append("\r\n---------------------------------------------------");
            sb.Append("\r\nAcceleration: " + args.Acceleration.ToString());
            sb.Append("\r\nAccuracy: " + args.Accuracy.ToString());
            sb.Append("\r\n---------------------------------------------------\r\n");
            sb.Append(OzDateTime.Now.ToString());

            string message = sb.ToString();
            Out_ToEngine(message);

            // Movement reports reach subscribers only while the subscriber power exists; the
            // engine always gets them.
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(message);
            }
        }

        #endregion

        #region GetHelp
        /// <summary>
        /// Returns the available commands.
        /// </summary>
        public override string GetHelpMsg()
        {
            // Only "gyroscope" is listed here, although "orientation" triggers the same reply.
            return base.GetHelpMsg() +
                "<B>gyroscope</B> - Get orientation data<BR>";
        }
        #endregion

        #region Initial Power
        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerSubscribers));
        }
        #endregion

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

        public override OzGPC GetTestGPC()
        {
            // A new test GPC is built on every call, unlike the NFC reader, which returns a stored
            // one.
            return new OzGPC_AndroidOrientationTest(this);
        }
    }
}
