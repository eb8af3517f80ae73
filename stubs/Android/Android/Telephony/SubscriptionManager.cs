// Stand-in for the Android API: Android.Telephony.SubscriptionManager, answered from the phone's SIM
// cards (Radio.SimCards).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Telephony
{
    public class SubscriptionManager : Java.Lang.Object
    {
        SubscriptionManager()
        {
        }

        public static SubscriptionManager From(Context context)
        {
            return new SubscriptionManager();
        }

        /// <summary>
        /// The active SIM cards in slot order; null when there is none, as on Android.
        /// </summary>
        public IList<SubscriptionInfo> ActiveSubscriptionInfoList
        {
            get
            {
                var list = Radio.SimCards.OrderBy(s => s.SlotIndex).Select(s => new SubscriptionInfo(s)).ToList();
                return list.Count == 0 ? null : list;
            }
        }

        public int ActiveSubscriptionInfoCount => Radio.SimCards.Count;

        /// <summary>
        /// The number of SIM slots.
        /// </summary>
        public int ActiveSubscriptionInfoCountMax => Radio.SlotCount;

        public SubscriptionInfo GetActiveSubscriptionInfoForSimSlotIndex(int slotIndex)
        {
            var sim = Radio.SimCards.FirstOrDefault(s => s.SlotIndex == slotIndex);
            return sim == null ? null : new SubscriptionInfo(sim);
        }

        public bool IsNetworkRoaming(int subscriptionId)
        {
            return Radio.SimCards.FirstOrDefault(s => s.SubscriptionId == subscriptionId)?.Roaming ?? false;
        }

        /// <summary>
        /// The phone's SIM cards do not change while it runs, so the listener is never called.
        /// </summary>
        public void AddOnSubscriptionsChangedListener(OnSubscriptionsChangedListener listener)
        {
        }

        public void RemoveOnSubscriptionsChangedListener(OnSubscriptionsChangedListener listener)
        {
        }

        public class OnSubscriptionsChangedListener : Java.Lang.Object
        {
            public virtual void OnSubscriptionsChanged()
            {
            }
        }
    }
}
