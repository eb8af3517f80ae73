using System;
using System.Linq;

using Ozeki.Droid;
using Ozeki;
using Android.Telephony;
using Android.OS;

namespace Ozeki.Droid
{
    ///<summary>
    ///Structures for creating multiple SIM for Android of API level  from 22-24
    ///</summary>
    [System.Runtime.Serialization.DataContract(Name = "OzAndroidSIMCard_Lvl22", Namespace = "Ozeki.Android")]
    public class OzAndroidSIMCard_Lvl22 : OzAndroidSIMCard
    {   
        private SubscriptionManager _sManager;
        private SubscriptionInfo _info;
        /// <summary>
        /// constructor of the object
        /// </summary>
        /// <param name="slot"></param>
        public OzAndroidSIMCard_Lvl22(int slot)
        {     
            // The slot must be set before loading, because RefreshSimInfo looks up the
            // subscription by SlotIndex.
            SlotIndex = slot;

            LoadSimInfo();            
        }

        ///<summary>
        ///Inherits the abstract method
        ///</summary>
        protected override void LoadSimInfo()
        {            
            _sManager  = SubscriptionManager.From(OzFrameworkAndroid.AndroidExecutionContext);
               
            RefreshSimInfo();
        }

        ///<summary>
        ///Re-reads all of the sim information. Useful for outdating settings
        ///</summary>
        protected override void RefreshSimInfo()
        {
            // Looked up again on every refresh, so a card removed from the slot turns the state to
            // Absent.
            _info = _sManager.GetActiveSubscriptionInfoForSimSlotIndex(SlotIndex);

            if (_info == null)
            {
                // On an empty slot the previous SmsManager, number and subscription ID are left as
                // they were.
                State = OzSIMCardState.Absent;
                return;
            }
            State = OzSIMCardState.Ready;
            SMSSupported = true;                            
            
            // The subscription ID must be set before the SmsManager and roaming lookups, which
            // both key on it.
            SubscriptionID = _info.SubscriptionId;
            
            //for API 22+ operators we need subscription IDs in order to propertly route SMS
            AndroidSMSManager = SmsManager.GetSmsManagerForSubscriptionId(SubscriptionID);
            
            IsRoaming = _sManager.IsNetworkRoaming(SubscriptionID);  

            PhoneNumber = _info.Number;
            ActualServiceProvider = _info.CarrierName;
            // CountryIso is upper-cased, so "hu" becomes "HU".
            MobileCountryCode = _info.CountryIso.ToUpper();
            SubscriptionID = _info.SubscriptionId;
        }

        ///<summary>
        ///Inherits the interface method and implements it witht he required APIs to execute
        ///</summary>
        public override void Dispose()
        {
            base.Dispose();
            DetachSubscriptionListener(_sManager);
        }
    }
}
