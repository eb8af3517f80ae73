/*
 * Holds the outcome of one submit. Protocol levels fill it with the message ID, and either
 * Confirmed with a transfer reference or Rejected with an error text.
 */
namespace Ozeki
{
    /// <summary>
    /// Whether the network took a message (or one part of it) for delivery.
    /// </summary>
    public class OzSubmitReport
    {
        public enum SubmitStatusType
        {
            Unknown,
            Confirmed,
            Rejected
        }

        public string ID { get; set; }
        public SubmitStatusType SubmitStatus { get; set; }
        public string SubmitReference { get; set; }
        public string StatusMessage { get; set; }

        public OzSubmitReport()
        {
        }

        /// <summary>
        /// Leaves SubmitReference and StatusMessage null. The four-argument form fills them, and
        /// the levels pass an empty string for the one that does not apply.
        /// </summary>
        public OzSubmitReport(string id, SubmitStatusType submitStatus)
        {
            ID = id;
            SubmitStatus = submitStatus;
        }

        public OzSubmitReport(string id, SubmitStatusType submitStatus, string submitReference, string statusMessage)
            : this(id, submitStatus)
        {
            SubmitReference = submitReference;
            StatusMessage = statusMessage;
        }
    }
}
