using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A message that goes through the kernel, with its tags and the submit and delivery reports
    /// that came back for it.
    /// </summary>
    public class OzMessage
    {
        readonly List<OzSubmitReport> _submitReports = new List<OzSubmitReport>();
        readonly List<OzDeliveryReport> _deliveryReports = new List<OzDeliveryReport>();

        public string ID { get; } = Guid.NewGuid().ToString("N");
        public string Text { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public OzTags Tags { get; } = new OzTags();

        /// <summary>
        /// A message of the kernel itself (tagged "SystemMessage"), not one for a user to read.
        /// </summary>
        public bool IsSystemMessage()
        {
            return Tags.GetTag("SystemMessage") != null;
        }

        public IReadOnlyList<OzSubmitReport> SubmitReports
        {
            get { lock (_submitReports) return _submitReports.ToArray(); }
        }

        public IReadOnlyList<OzDeliveryReport> DeliveryReports
        {
            get { lock (_deliveryReports) return _deliveryReports.ToArray(); }
        }

        public void AddSubmitReport(OzSubmitReport report)
        {
            lock (_submitReports)
                _submitReports.Add(report);
        }

        public void AddToDeliveryReportList(OzDeliveryReport report)
        {
            lock (_deliveryReports)
                _deliveryReports.Add(report);
        }
    }
}
