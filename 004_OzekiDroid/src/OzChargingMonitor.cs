/*
 * Turns Android battery and charger readings into a chat-style connection. On connect it keeps a
 * battery snapshot and listens to the shared charging listener. When the plugged state flips
 * between unplugged and plugged, it sends "on" or "off" to the engine and to subscribers. Each new
 * snapshot updates the detail labels through property-change notifications. Incoming text commands
 * are answered from a fresh reading. A feature singleton makes sure one such connection exists
 * when it starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Android.Locations;
using Android.OS;
using System;

namespace Ozeki.Droid
{

    /// <summary>
    /// Holds no settings of its own; it gives the charger connection its own data-contract config
    /// type, which the Config property casts to and the form binds to.
    /// </summary>
    [DataContract(Name="OzCCharger_Config", Namespace = "Ozeki.Android")]
    [OzA_FormHeader(DescriptionLabel = "Configure your charging listener")]
    public class OzCCharger_Config : OzConf_BaseSensorMessage
    {
        public OzCCharger_Config() : base() { }
    }


    [OzA_NiceTypeName("Charger Monitor")]
    [OzA_Icon("AndroidChargerIcon.svg", Mini16x16 = "AndroidChargerIcon_16x16.svg")]
    [DataContract(Name = "OzCCharger", Namespace = "Ozeki.Android")]
    [OzA_FormHeader(DescriptionLabel = "You can monitor the charging state and the battery level of your phone.")]
    [OzA_Description("You can monitor the charging state and the battery level of your phone.", Description100 = "Android charging listener forwards charging state and battery level data to OZEKI.")]
    public class OzCCharger : OzC_Chat, IOzCharger, IOzButtonController
    {
        public const string Icon = "AndroidChargerIcon.svg";
        public const string Icon_mini = "AndroidChargerIcon_16x16.svg";

        /// <summary>
        /// These exact texts are sent to the engine and to every subscriber when the charger is
        /// plugged in or unplugged.
        /// </summary>
        public const string ON = "on";
        public const string OFF = "off";

        /// <summary>
        /// Message text is lowercased and then matched against these names with a case-sensitive
        /// Enum.Parse, so the names must stay lowercase. Renaming one changes the word users type,
        /// and the help text lists them separately.
        /// </summary>
        public enum Commands
        {
            level,
            voltage,
            charging,
            temperature,
            health,
            extra,
            detail
        }

        /// <summary>
        /// Last battery snapshot; all detail labels read it, and it is only replaced through the
        /// Info setter so changes get announced.
        /// </summary>
        OzBatteryInfo _info;

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        #region IOzCharger

        /// <summary>
        /// Gets current charger state.
        /// </summary>
        public bool State
        {
            // Reads the listener's current battery state on every call instead of the cached
            // snapshot, so it can differ from the labels until the next update.
            get { return IsChargerConnected(); }
        }

        /// <summary>
        /// Event on charger state changed.
        /// </summary>
        public event EventHandler<OzPowerChangeArgs> OnChargerStateChanged;

        #endregion

        /// <summary>
        /// The snapshot is stored before subscribing, so the first change event compares against
        /// the real earlier state rather than an empty one. Only then is the listener started.
        /// </summary>
        protected override void PerformConnect()
        {
            Info = OzChargingListener.Instance.GetCurrentBatteryInfo();

            OzChargingListener.Instance.OnCharginStateChanged += Instance_OnCharginStateChanged;
            OzChargingListener.Instance.Start();

            CallOnConnected();
        }

        /// <summary>
        /// Detects edges, not levels. For example, unplugged→AC sends "on" and plugged→unplugged
        /// sends "off", but AC→USB sends neither because both sides count as plugged. The two
        /// conditions cannot both hold for one event.
        /// </summary>
        void Instance_OnCharginStateChanged(object sender, OzEventArgs<OzBatteryInfo> e)
        {
            OzBatteryInfo oldInfo = Info;
            Info = e.Item;

            if (oldInfo.Plugged == OzBatteryPlugged.Unplugged && Info.Plugged != OzBatteryPlugged.Unplugged)
            {
                Out_ToEngine(ON);
                
                // The subscribers power is looked up with a check before use, so a host without it
                // still reports to the engine.
                if (PowerHost.HasPower<OzPowerSubscribers>())
                    PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(ON);

                OzLogger.Log(LogSource, LogLevel.Debug, "Charger connected, device is charging");
            }

            if (oldInfo.Plugged != OzBatteryPlugged.Unplugged && Info.Plugged == OzBatteryPlugged.Unplugged)
            {
                Out_ToEngine(OFF);
                
                if (PowerHost.HasPower<OzPowerSubscribers>())
                    PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(OFF);

                OzLogger.Log(LogSource, LogLevel.Debug, "Charger disconnected.");
            }

            // Raised for every listener notification, including level-only changes, with the
            // plugged flag and level text from the new snapshot.
            CallOnChargerStateChanged(Info.Plugged != OzBatteryPlugged.Unplugged, Info.GetLevelInfo());
        }

        /// <summary>
        /// Unsubscribes before stopping the shared listener, then lets the base class finish
        /// disconnecting before announcing it.
        /// </summary>
        protected override void PerformDisconnect()
        {
            OzChargingListener.Instance.OnCharginStateChanged -= Instance_OnCharginStateChanged;
            OzChargingListener.Instance.Stop();

            base.PerformDisconnect();
            CallOnDisconnected();
        }

        public bool IsChargerConnected()
        {
            return OzChargingListener.Instance.GetCurrentBatteryInfo().Plugged != OzBatteryPlugged.Unplugged;
        }

        /// <summary>
        /// Like State, this asks the listener for a fresh reading and does not touch the cached
        /// snapshot or the labels.
        /// </summary>
        public string GetBatteryLevel()
        {
            return OzChargingListener.Instance.GetCurrentBatteryInfo().GetLevelInfo();
        }


        /// <summary>
        /// Raises charger state changed event
        /// </summary>
        /// <param name="charging">Charger state</param>
        /// <param name="batteryLevel">Battery levet percentage</param>
        void CallOnChargerStateChanged(bool charging, string batteryLevel)
        {
            OnChargerStateChanged.Raise(this, new OzPowerChangeArgs(charging, batteryLevel));
        }

        #region OzButtonController

        /// <summary>
        /// Casts the base config; a config object of any other type would throw
        /// InvalidCastException on read.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public OzCCharger_Config Config
        {
            get { return (OzCCharger_Config)base.Config; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzCCharger_Config();
        }

        /// <summary>
        /// Each label's Name must match the string the Info setter passes to CallOnPropertyChanged,
        /// or the shown value will not refresh when the battery changes.
        /// </summary>
        [OzA_Details_ControlTable(Name = "BatteryPresent", Label = "Battery", Section = "Battery", Type = typeof(OzGPC_Label))]
        public string BatteryPresent
        {
            get
            {
                if (!_info.Present)
                    return "Battery is Absent";
                else
                    return "Battery is present.";
            }
        }

        [OzA_Details_ControlTable(Name = "BatteryLevel", Label = "Battery Level", Section = "Battery", Type = typeof(OzGPC_Label))]
        public string BatteryLevel
        {
            get { return _info.GetLevelInfo(); }
        }

        [OzA_Details_ControlTable(Name = "BatteryTemperature", Label = "Battery Temperature", Section = "Battery", Type = typeof(OzGPC_Label))]
        public string BatteryTemperature
        {
            get { return _info.GetTemperatureInfo(); }
        }

        [OzA_Details_ControlTable(Name = "BatteryVoltage", Label = "Battery Voltage", Section = "Battery", Type = typeof(OzGPC_Label))]
        public string BatteryVoltage
        {
            get { return _info.GetVoltageInfo(); }
        }

        [OzA_Details_ControlTable(Name = "BatteryHealth", Label = "Battery Health", Section = "Battery", Type = typeof(OzGPC_Label))]
        public string BatteryHealth
        {
            get { return _info.GetHealthInfo(); }
        }

        /// <summary>
        /// Shown as capacity, but it is fed and refreshed from the snapshot's charge counter.
        /// </summary>
        [OzA_Details_ControlTable(Name = "BatteryCapacity", Label = "Battery Capacity", Section = "Extra Battery info", Type = typeof(OzGPC_Label))]
        public string BatteryCapacity
        {
            get { return _info.GetCapacityInfo(); }
        }

        /// <summary>
        /// Refreshed when the snapshot's energy counter changes.
        /// </summary>
        [OzA_Details_ControlTable(Name = "BatteryEnergy", Label = "Battery Energy", Section = "Extra Battery info", Type = typeof(OzGPC_Label))]
        public string BatteryEnergy
        {
            get { return _info.GetEnergyInfo(); }
        }

        [OzA_Details_ControlTable(Name = "BatteryCurrent", Label = "Battery Current", Section = "Extra Battery info", Type = typeof(OzGPC_Label))]
        public string BatteryCurrent
        {
            get { return _info.GetCurrentInfo(); }
        }

        [OzA_Details_ControlTable(Name = "BatteryAverageCurrent", Label = "Battery Average Current", Section = "Extra Battery info", Type = typeof(OzGPC_Label))]
        public string BatteryAverageCurrent
        {
            get { return _info.GetAverageCurrentInfo(); }
        }


        [OzA_Details_ControlTable(Name = "BatteryStatus", Label = "Charging Status", Section = "Charging", Type = typeof(OzGPC_Label))]
        public string BatteryStatus
        {
            get { return _info.GetChargingInfo(); }
        }

        [OzA_Details_ControlTable(Name = "ChargerPluggedIn", Label = "Charger", Section = "Charging", Type = typeof(OzGPC_Label))]
        public string ChargerPluggedIn
        {
            get { return _info.GetPluggedInfo(); }
        }

        /// <summary>
        /// The setter compares the new snapshot field by field with the old one and notifies only
        /// the labels whose source changed. A change in ChargeCounter refreshes "BatteryCapacity",
        /// and a change in CurrentNow refreshes "BatteryCurrent".
        /// </summary>
        public OzBatteryInfo Info
        {
            get { return this._info; }
            set
            {
                OzBatteryInfo oldInfo = this._info;
                this._info = value;

                if (this._info.Present != oldInfo.Present)
                    CallOnPropertyChanged("BatteryPresent");

                if (this._info.Health != oldInfo.Health)
                    CallOnPropertyChanged("BatteryHealth");

                if (this._info.Status != oldInfo.Status)
                    CallOnPropertyChanged("BatteryStatus");

                if (this._info.Plugged != oldInfo.Plugged)
                    CallOnPropertyChanged("ChargerPluggedIn");

                if (this._info.Level != oldInfo.Level)
                    CallOnPropertyChanged("BatteryLevel");

                if (this._info.Temperature != oldInfo.Temperature)
                    CallOnPropertyChanged("BatteryTemperature");

                if (this._info.Voltage != oldInfo.Voltage)
                    CallOnPropertyChanged("BatteryVoltage");

                if (this._info.ChargeCounter != oldInfo.ChargeCounter)
                    CallOnPropertyChanged("BatteryCapacity");

                if (this._info.EnergyCounter != oldInfo.EnergyCounter)
                    CallOnPropertyChanged("BatteryEnergy");

                if (this._info.CurrentNow != oldInfo.CurrentNow)
                    CallOnPropertyChanged("BatteryCurrent");

                if (this._info.CurrentAverage != oldInfo.CurrentAverage)
                    CallOnPropertyChanged("BatteryAverageCurrent");
            }
        }

        /// <summary>
        /// System messages are left untaken. Any text that is not a known command goes to the base
        /// chat handling, so only exact command words are answered here. For example, "Level"
        /// becomes "level" and gets the level sentence.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask messageDeliveryTask)
        {
            if (messageDeliveryTask.Message.IsSystemMessage())
                return OzProcResult.CompletedNotTaken;

            string command = messageDeliveryTask.Message.Text.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            string resp = string.Empty;
            if (!GetResponseToCommad(command, out resp))
                return base.In(messageDeliveryTask);

            SendResponse(messageDeliveryTask, resp);
            return OzProcResult.Completed;
        }

        /// <summary>
        /// Lists the command words as HTML lines added to the base help; keep it in step with
        /// Commands.
        /// </summary>
        public override string GetHelpMsg()
        {
            return base.GetHelpMsg() + @"<B>level</B><BR>
<B>health</B><BR>
<B>voltage</B><BR>
<B>charging</B><BR>
<B>temperature</B><BR>
<B>extra</B>(not supported by every device)<BR>
<B>detail</B> all available info<BR>
";
        }

        /// <summary>
        /// Returns false only when parsing fails, which any exception from Enum.Parse signals, so
        /// the caller can fall back. A recognised command also replaces Info, which refreshes the
        /// detail labels as a side effect.
        /// </summary>
        public bool GetResponseToCommad(string command, out string response)
        {
            response = string.Empty;

            Commands cmd;
            try
            {
                cmd = (Commands)System.Enum.Parse(typeof(Commands), command);
            }
            catch
            {
                return false;
            }

            // The reply uses this fresh reading, not the snapshot from the last change event.
            OzBatteryInfo info = OzChargingListener.Instance.GetCurrentBatteryInfo();
            Info = info;

            switch (cmd)
            {
                case Commands.level:
                    response = info.GetLevelInfoSentence();
                    break;
                case Commands.voltage:
                    response = info.GetVoltageInfoSentence();
                    break;
                case Commands.charging:
                    response = info.GetChargingInfoSentence();
                    break;
                case Commands.health:
                    response = info.GetHealthInfoSentence();
                    break;
                case Commands.temperature:
                    response = info.GettemperatureInfoSentence();
                    break;
                case Commands.extra:
                    response = info.GetExtraInfoSentence();
                    break;
                case Commands.detail:
                    response = info.ToString();
                    break;
            }
            // Every reply ends with an HTML line break and the current time, so a reply shows when
            // the reading was taken.
            response = response + "<BR>\r\n" + OzDateTime.Now.ToString();

            return true;
        }

        public void SendResponse(OzMessageDeliveryTask requestTask, string response)
        {
            // Passing the request task lets the engine address the reply to the sender of the
            // command.
            Out_ToEngine(requestTask, response);
        }

        #endregion


        /// <summary>
        /// The subscribers power created here is what the change handler and the Subscribers tab
        /// look up. GetTabs fetches it without checking, so this call must stay.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();

            CreatePower(typeof(OzPowerSubscribers));
        }

        /// <summary>
        /// The Subscribers tab, where the addresses that get the ON/OFF notifications are managed.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = base.GetTabs(r);
            tabs.Add(new OzProvidedTabPage("Subscribers", PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Admin(), "events.svg"));
            return tabs;
        }
    }

    [OzA_NiceTypeName("Charging monitor")]
    public class OzFeatureChargingMonitor : OzFeature
    {
        static object _sync = new object();
        static OzFeatureChargingMonitor _instance;
        /// <summary>
        /// Lazily created with double-checked locking, so concurrent first calls share one
        /// instance; the outer check avoids taking the lock after creation.
        /// </summary>
        public static OzFeatureChargingMonitor Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureChargingMonitor();
                    return _instance;
                }
            }
        }

        protected OzFeatureChargingMonitor() { }

        /// <summary>
        /// Ensures one charger connection is present. SingleOrDefault throws if more than one
        /// exists. If none exists, it creates one set to connect on startup and adds it as a
        /// protected item.
        /// </summary>
        protected override void DoStart()
        {
            base.DoStart();

            OzC c = OzConnectionManager.Instance.Select().Query().SingleOrDefault(x => x is OzCCharger);
            if (c == null)
            {
                c = new OzCCharger();
                c.Config.ConnectOnStartup = true;
                OzConnectionManager.Instance.AddProtectedItem(c);
            }
        }
    }
}
