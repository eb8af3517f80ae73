/*
 * Carries one delivery report's fields and presents them two ways: ToString gives a readable line,
 * and ToTags gives message tags with both dates in round-trip form.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Whether a submitted message (or one part of it) reached its recipient.
    /// </summary>
    public class OzDeliveryReport
    {
        public enum DeliveryStatusType
        {
            Unknown,
            Delivered,
            NotDelivered
        }

        public string DeliveredToAddress { get; set; }
        public DateTime SubmitDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DeliveryStatusType DeliveryStatus { get; set; }
        public string SubmitReference { get; set; }

        public override string ToString()
        {
            // Only a Delivered report shows its delivery date; Unknown and NotDelivered reports
            // end after the reference.
            return "Delivery report: " + DeliveryStatus + " to " + DeliveredToAddress + ", reference " + SubmitReference +
                (DeliveryStatus == DeliveryStatusType.Delivered ? ", delivered " + DeliveryDate : "");
        }

        /// <summary>
        /// The report as message tags.
        /// </summary>
        public OzTags ToTags()
        {
            var tags = new OzTags();
            tags.AddTag("DeliveryStatus", DeliveryStatus.ToString());
            tags.AddTag("DeliveredToAddress", DeliveredToAddress);
            tags.AddTag("SubmitReference", SubmitReference);
            // The "o" round-trip format keeps full precision and the DateTime kind, so the text
            // parses back to the same value.
            tags.AddTag("SubmitDate", SubmitDate.ToString("o"));
            tags.AddTag("DeliveryDate", DeliveryDate.ToString("o"));
            return tags;
        }
    }
}
