// Stand-in for the Android API: Android.Telephony.SubscriptionInfo, one active SIM card's record.
using Android.Runtime;

namespace Android.Telephony
{
    public class SubscriptionInfo : Java.Lang.Object
    {
        internal SubscriptionInfo(SimCard sim)
        {
            SubscriptionId = sim.SubscriptionId;
            SimSlotIndex = sim.SlotIndex;
            Number = sim.Number;
            CarrierName = sim.Operator;
            CountryIso = sim.CountryIso;
        }

        public int SubscriptionId { get; }

        public int SimSlotIndex { get; }

        public string Number { get; }

        public string CarrierName { get; }

        public string CountryIso { get; }
    }
}
