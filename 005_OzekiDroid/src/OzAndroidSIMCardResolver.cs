using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Telephony;

using Ozeki;

namespace Ozeki.Droid
{
    ///<summary>
    ///Resolves the SIM cards of the device
    ///</summary>
    public class OzAndroidSIMCardResolver
    {
        ///<summary>
        ///True, if the device supports dual SIM
        ///</summary>
        public static bool DualSIMSupported;

        ///<summary>
        ///Number of active SIM cards (with payment method set, a.k.a olded SIM)
        ///</summary>
        public static int SIMCardCount;
        
        ///<summary>
        ///How many SIM cards (with IMSI) can be plugged into the cellphone
        ///</summary>
        public static int SIMCardSlotCount;

        /// <summary>
        /// Runs once per process, so the counts reflect the SIMs present at first use and are not
        /// refreshed when a SIM is inserted or removed later.
        /// </summary>
        static OzAndroidSIMCardResolver()
        {        
            // SubscriptionManager exists only from API 22; older devices are treated as single-SIM
            // with one slot.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 22)
            {
                var manager = Android.Telephony.SubscriptionManager.From(OzFrameworkAndroid.AndroidExecutionContext);
                SIMCardCount = manager.ActiveSubscriptionInfoCount;

                // ActiveSubscriptionInfoCountMax is the number of slots, so a value of 2 means
                // dual SIM even if only one card is inserted.
                if (manager.ActiveSubscriptionInfoCountMax > 1)
                    DualSIMSupported = true;
                else
                    DualSIMSupported = false;

                SIMCardSlotCount = manager.ActiveSubscriptionInfoCountMax;
            }
            else 
            {
                DualSIMSupported = false;
                SIMCardCount = 1;
                SIMCardSlotCount = 1;
            }
        }

        ///<summary>
        ///Returns list of active sim cards of the client
        ///</summary>
        ///<remarks>Active SIM cards mean that payment method is configured for the SIM</remarks>
        public static List<OzAndroidSIMCard> GetActiveSimCards()
        {                 
            List<OzAndroidSIMCard> rets = new List<OzAndroidSIMCard>();

            try
            {
                // Below API 22 there is no subscription list, so the single default SIM is
                // returned instead.
                if ((int)Build.VERSION.SdkInt >= 22)
                {
                    var manager = SubscriptionManager.From(OzFrameworkAndroid.AndroidExecutionContext);

                    if (manager == null)
                        return rets;

                    var list = manager.ActiveSubscriptionInfoList;

                    // The list is null when no SIM is active; an empty list is returned then.
                    if (list == null)
                        return rets;

                    foreach (var sc in list)
                    {
                        OzAndroidSIMCard c = null;
                        // API 24 and up gets a per-subscription TelephonyManager; API 22-23
                        // single-slot devices fall back to the default SmsManager; API 22-23
                        // multi-slot devices route by slot index.
                        if ((int)Build.VERSION.SdkInt >= 24)
                            c = new OzAndroidSIMCard_Lvl24(sc);
                        else if ((int)Build.VERSION.SdkInt < 24 && manager.ActiveSubscriptionInfoCountMax < 2)
                            c = new OzAndroidSIMCard_Lvl21();
                        else
                            c = new OzAndroidSIMCard_Lvl22(sc.SimSlotIndex);
                        rets.Add(c);
                    }
                }
                else
                    rets.Add(GetDefaultSimCard());
            }catch
            {
                return rets;
            }

            return rets;
        }
        ///<summary>
        ///Obtains the information about the default SIM of the client
        ///</summary>
        ///<remarks>Additional information is filled up in case it is not available on certain Android versions</remarks>
        public static OzAndroidSIMCard GetDefaultSimCard()
        {            
            if ((int)Build.VERSION.SdkInt >= 22)
            {
                OzAndroidSIMCard c = null;
                
                // First() throws when no subscription is active, so callers must expect an
                // exception on a device without a SIM.
                var cc = SubscriptionManager.From(OzFrameworkAndroid.AndroidExecutionContext).ActiveSubscriptionInfoList.First();
                if ((int)Build.VERSION.SdkInt >= 24)
                    c = new OzAndroidSIMCard_Lvl24(cc);
                else
                    c = new OzAndroidSIMCard_Lvl22(cc.SimSlotIndex);                                               

                return c;
            }
            else
                return new OzAndroidSIMCard_Lvl21();
        }
    }    
}
