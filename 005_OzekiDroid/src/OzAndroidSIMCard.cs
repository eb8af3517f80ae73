/*
 * Models one Android SIM slot as an abstract base whose API-level subclasses supply the abstract
 * refresh and load steps. Serialization keeps only the slot index, and the deserialization hook
 * resets the text fields to placeholders and reloads the rest from the device. Telephony values
 * overwrite a placeholder only when Android reports a non-empty value, and a subscription listener
 * triggers a refresh on change. Cards compare by slot, subscription and home provider, and each
 * card can build an SMS client named after its slot.
 */
using Android.OS;
using Android.Telephony;
using Ozeki;
using static Ozeki.Droid.OzFrameworkAndroid;
using System;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
    /// <summary>
    /// The known types let a data contract serializer write and read the API-level subclasses
    /// through this abstract base.
    /// </summary>
    [DataContract(Name = "OzAndroidSIMCard", Namespace = "Ozeki.Android")]
    [KnownType(typeof(OzAndroidSIMCard_Lvl21))]
    [KnownType(typeof(OzAndroidSIMCard_Lvl22))]
    [KnownType(typeof(OzAndroidSIMCard_Lvl24))]
    public abstract class OzAndroidSIMCard : IDisposable
    {
        public const string UnknownValue = "Unknown";

        /// <summary>
        /// This is the only serialized member, so every other property is rebuilt after
        /// deserialization.
        /// </summary>
        [DataMember]
        public int SlotIndex { get; protected set; }

        public virtual int SubscriptionID { get; protected set; }

        public virtual string HomeServiceProvider { get; set; }

        public virtual string ActualServiceProvider { get; set; }

        public virtual string PhoneNumber { get; set; }

        public virtual string MobileCountryCode { get; set; }

        public virtual bool SMSSupported { get; set; }
        public virtual bool IsRoaming { get; set; }

        public OzSIMCardState State { get; set; }
        public virtual string SMSCAddress { get; set; }

        public SmsManager AndroidSMSManager { get; protected set; }

        protected abstract void RefreshSimInfo();

        protected abstract void LoadSimInfo();

        public void GetSIMInfo(TelephonyManager manager)
        {
        }

        /// <summary>
        /// The state cast requires OzSIMCardState numbering to match Android's SimState values.
        /// </summary>
        protected void LoadFromTelephonyManager(TelephonyManager manager)
        {
            State = (OzSIMCardState)manager.SimState;
            SMSSupported = manager.IsSmsCapable;
            IsRoaming = manager.IsNetworkRoaming;
            // Null or empty values are skipped, so a property keeps its earlier value, such as the
            // placeholder set by Init.
            if (!string.IsNullOrEmpty(manager.Line1Number))
            {
                this.PhoneNumber = manager.Line1Number;
            }
            if (!string.IsNullOrEmpty(manager.NetworkOperatorName))
            {
                this.ActualServiceProvider = manager.NetworkOperatorName;
            }
            if (!string.IsNullOrEmpty(manager.SimOperatorName))
            {
                this.HomeServiceProvider = manager.SimOperatorName;
            }
            if (!string.IsNullOrEmpty(manager.SimCountryIso))
            {
                // For example, a SIM country ISO of "de" is stored as "DE".
                this.MobileCountryCode = manager.SimCountryIso.ToUpper();
            }
        }

        /// <summary>
        /// The instance is kept so the same object can be removed in DetachSubscriptionListener.
        /// </summary>
        OzSubscriptionChangeListener _subscriptionListener;

        protected void AttachSubscriptionListener(SubscriptionManager manager)
        {
            // If registration throws, the exception is swallowed and the card goes on without
            // change notifications.
            try
            {
                _subscriptionListener = new OzSubscriptionChangeListener();
                _subscriptionListener.OnSubscriptionChanged += _subscriptionListener_OnSubscriptionChanged;
                manager.AddOnSubscriptionsChangedListener(_subscriptionListener);
            }
            catch (System.Exception)
            {
            }
        }

        private void _subscriptionListener_OnSubscriptionChanged(object sender, EventArgs e)
        {
            RefreshSimInfo();
        }

        /// <summary>
        /// This uses the listener stored by AttachSubscriptionListener, so attaching must run
        /// first.
        /// </summary>
        protected void DetachSubscriptionListener(SubscriptionManager manager)
        {
            manager.RemoveOnSubscriptionsChangedListener(_subscriptionListener);
            _subscriptionListener.OnSubscriptionChanged -= _subscriptionListener_OnSubscriptionChanged;
        }

        OzPhoneStateChangeListener _stateListener;

        private void LoadDefaultSimInfo()
        {
            TelephonyManager manager = (TelephonyManager)AndroidExecutionContext.GetSystemService(global::Android.Content.Context.TelephonyService);
            AndroidSMSManager = SmsManager.Default;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 22)
            {
                this.SubscriptionID = AndroidSMSManager.SubscriptionId;
            }

            GetSIMInfo(manager);
        }

        /// <summary>
        /// For example, slot 1 on a carrier named Carrier while roaming from US gives "Slot 1:
        /// Carrier(roaming from US)", and a known phone number follows directly with no separator.
        /// </summary>
        public override string ToString()
        {
            if (this.State != OzSIMCardState.Absent)
            {
                return "Slot " + this.SlotIndex + ": " + this.ActualServiceProvider + "(" + (this.IsRoaming ? "roaming from " : "") + this.MobileCountryCode + ")" + ((string.IsNullOrEmpty(this.PhoneNumber)) ? "" : this.PhoneNumber);
            }
            else return "Slot " + this.SlotIndex + ": Empty";
        }

        /// <summary>
        /// Identity uses the slot, subscription ID and home provider only, so changes in roaming,
        /// state or phone number do not make two cards unequal. The type test already rejects null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OzAndroidSIMCard) || obj is null)
            {
                return false;
            }
            OzAndroidSIMCard simCard = obj as OzAndroidSIMCard;
            return this.SlotIndex == simCard.SlotIndex && this.SubscriptionID == simCard.SubscriptionID && this.HomeServiceProvider == simCard.HomeServiceProvider;
        }

        /// <summary>
        /// The hash covers the same three values as Equals, so equal cards hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (new { SlotIndex, SubscriptionID, HomeServiceProvider }).GetHashCode();
        }

        public static bool operator ==(OzAndroidSIMCard sim1, OzAndroidSIMCard sim2)
        {
            // ReferenceEquals is used so the null check does not call this operator again.
            if (ReferenceEquals(sim1, null))
            {
                return ReferenceEquals(sim2, null);
            }
            return sim1.Equals(sim2);
        }

        public static bool operator !=(OzAndroidSIMCard sim1, OzAndroidSIMCard sim2)
        {
            return !(sim1 == sim2);
        }

        public OzC_SMSClient_Android CreateSMSClient()
        {
            // The SMS client's configuration wraps this card and is set to connect on startup.
            OzConf_C_SMSClient_Android smsClientConf = new OzConf_C_SMSClient_Android(new OzConf_P_SMSAndroid(this));
            smsClientConf.ConnectOnStartup = true;
            OzC_SMSClient_Android result = new OzC_SMSClient_Android();
            result.Name = getSmsClientName();
            result.Config = smsClientConf;

            return result;
        }

        private string getSmsClientName()
        {
            // SlotIndex starts at zero, so slot 0 gives the name "SIM1".
            return "SIM" + (this.SlotIndex + 1); 
        }

        public OzAndroidSIMCard()
        {
            Init();
        }

        /// <summary>
        /// This runs once the serializer has restored SlotIndex.
        /// </summary>
        [OnDeserialized()]
        public void LoadAfterdeserialize(StreamingContext context)
        {
            LoadAfterDeserialization();
        }

        public void LoadAfterDeserialization() 
        {
            // Android throws if the current thread already has a Looper, so one is prepared only
            // where there is none yet.
            if (Looper.MyLooper() == null)
                Looper.Prepare();
            // Data contract deserialization does not run the constructor, so the placeholders are
            // set here instead.
            Init();
            // The subclass loads after the placeholders are set, so any value it cannot read stays
            // "Unknown".
            this.LoadSimInfo();
        }

        private void Init()
        {
            this.PhoneNumber = UnknownValue;
            this.ActualServiceProvider = UnknownValue;
            this.HomeServiceProvider = UnknownValue;
            this.MobileCountryCode = UnknownValue;
        }

        public virtual void Dispose()
        {
        }
    }
}
