using Ozeki.Droid;
using Ozeki;

namespace Ozeki.Droid
{
    ///<summary>
    ///Class for holding information about Android &lt; Lvl 22 subscription IDs. Only one SIM can operate under this limitation
    ///</summary>
    [System.Runtime.Serialization.DataContract(Name = "OzAndroidSIMCard_Lvl21", Namespace = "Ozeki.Android")]
    public class OzAndroidSIMCard_Lvl21 : OzAndroidSIMCard
    {   
        private Android.Telephony.TelephonyManager _manager;
        ///<summary>
        ///Constructor of the object
        ///</summary>
        public OzAndroidSIMCard_Lvl21()
        {     
            LoadSimInfo();
        }        

        ///<summary>
        ///Inherits the abstract method
        ///</summary>
        protected override void LoadSimInfo()
        {    
            // Reads the device-wide TelephonyManager, because before API 22 there is no per-SIM
            // manager.
            _manager = (Android.Telephony.TelephonyManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.TelephonyService);                        
                        
            RefreshSimInfo();

            // A single SIM is always reported as slot 0, and -1 marks the absence of a
            // subscription ID.
            SlotIndex = 0;
            SubscriptionID = -1;
            
            // The default SmsManager is used because it cannot be bound to a subscription at this
            // API level.
            AndroidSMSManager = Android.Telephony.SmsManager.Default;
        }

        ///<summary>
        ///Implements the interface method
        ///</summary>
        protected override void RefreshSimInfo()
        {
            LoadFromTelephonyManager(_manager);
        }
    }
}
