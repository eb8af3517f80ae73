// Stand-in for the Android API: Android.Telephony.TelephonyManager, answered from one of the phone's
// SIM cards (the default one, or the one of a subscription).
using System.Linq;
using Android.Runtime;

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        readonly int? _subscriptionId;

        internal TelephonyManager(int? subscriptionId = null)
        {
            _subscriptionId = subscriptionId;
        }

        SimCard Sim => _subscriptionId == null
            ? Radio.SimCards.OrderBy(s => s.SlotIndex).FirstOrDefault()
            : Radio.SimCards.FirstOrDefault(s => s.SubscriptionId == _subscriptionId);

        public TelephonyManager CreateForSubscriptionId(int subId)
        {
            return new TelephonyManager(subId);
        }

        public SimState SimState => Sim == null ? SimState.Absent : SimState.Ready;

        public bool IsSmsCapable => true;

        public bool IsNetworkRoaming => Sim?.Roaming ?? false;

        public string Line1Number => Sim?.Number;

        public string NetworkOperatorName => Sim?.Operator ?? "";

        public string SimOperatorName => Sim?.Operator ?? "";

        public string SimCountryIso => Sim?.CountryIso ?? "";
    }
}
