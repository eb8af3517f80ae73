using System;

using Ozeki.Droid;

namespace Ozeki.Droid
{
    ///<summary>
    ///Implements storage structures for Android API 24 and higher 
    ///</summary>
    [System.Runtime.Serialization.DataContract(Name = "OzAndroidSIMCard_Lvl24", Namespace = "Ozeki.Android")]
    public class OzAndroidSIMCard_Lvl24 : OzAndroidSIMCard
    {
        private Android.Telephony.TelephonyManager _manager;
        private Android.Telephony.SubscriptionManager _sManager;
        private Android.Telephony.SubscriptionInfo subscription;
        /// <summary>
        /// Constructor of the object
        /// </summary>
        /// <param name="info"></param>
        public OzAndroidSIMCard_Lvl24(Android.Telephony.SubscriptionInfo info)
        {     
            // Only the slot is kept from the passed info; the subscription is looked up again by
            // slot in LoadSimInfo.
            SlotIndex = info.SimSlotIndex;
            LoadSimInfo();            
        }

        ///<summary>
        ///Inherits the abstract method that loads hardware information
        ///</summary>
        protected override void LoadSimInfo()
        {
            var mg = Android.Telephony.SubscriptionManager.From(OzFrameworkAndroid.AndroidExecutionContext);

            subscription = mg.GetActiveSubscriptionInfoForSimSlotIndex(SlotIndex);
            var manager = (Android.Telephony.TelephonyManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.TelephonyService);
            // Creates a TelephonyManager bound to this subscription so that the values read
            // describe this SIM and not the default one; this throws if the slot has no active
            // subscription.
            _manager = manager.CreateForSubscriptionId(subscription.SubscriptionId);            
       
            RefreshSimInfo(); 
        }

        ///<summary>
        ///Inherits the interface
        ///</summary>
        protected override void RefreshSimInfo()
        {
            var mg = Android.Telephony.SubscriptionManager.From(OzFrameworkAndroid.AndroidExecutionContext);
            subscription = mg.GetActiveSubscriptionInfoForSimSlotIndex(SlotIndex);
            if (subscription != null)
            {
                var manager = (Android.Telephony.TelephonyManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.TelephonyService);
                _manager = manager.CreateForSubscriptionId(subscription.SubscriptionId);
            }

            // Loads from the telephony manager first, so the subscription values set below take
            // precedence over it.
            LoadFromTelephonyManager(_manager);

            // The subscription is looked up again by slot on each refresh, so a removed card is
            // reported as absent.
            if (subscription == null)
            {
                State = OzSIMCardState.Absent;
                return;
            }
            State = OzSIMCardState.Ready;
            SMSSupported = true;
                              
            SubscriptionID = subscription.SubscriptionId;
            AndroidSMSManager = Android.Telephony.SmsManager.GetSmsManagerForSubscriptionId(SubscriptionID);                     
          
            PhoneNumber = subscription.Number;
            ActualServiceProvider = subscription.CarrierName;
            MobileCountryCode = subscription.CountryIso.ToUpper();
            SubscriptionID = subscription.SubscriptionId;           
        } 

        public override void Dispose()
        {
            base.Dispose();
            // _sManager is never assigned in this class, so the detach receives null.
            DetachSubscriptionListener(_sManager);
        }
    }
}
