// Stand-in for the phone's side (not an Android API): a SIM card in one of the phone's slots.
namespace Android.Runtime
{
    public class SimCard
    {
        public SimCard(int slotIndex, int subscriptionId, string number, string @operator, string countryIso)
        {
            SlotIndex = slotIndex;
            SubscriptionId = subscriptionId;
            Number = number;
            Operator = @operator;
            CountryIso = countryIso;
        }

        /// <summary>
        /// Android's slot index: 0 for slot 1.
        /// </summary>
        public int SlotIndex { get; }

        public int SubscriptionId { get; }

        public string Number { get; set; }

        public string Operator { get; set; }

        public string CountryIso { get; set; }

        public bool Roaming { get; set; }
    }
}
