/*
 * Turns a MessageSummary into a text body of CRLF-terminated lines. The lines are the
 * Messages-Waiting flag as yes or no, an optional Message-Account line, one count line per summary
 * line, and then each optional header copied as given.
 */
namespace Ozeki.VoIP {
    using System.Text;

    public static class MessageSummaryBuilder {

        public static string ToBody(MessageSummary messageSummary) {
            var builder = new StringBuilder();
            var message = (messageSummary.MessageWaiting) ? "yes" : "no";
            builder.Append(string.Format("Messages-Waiting: {0}\r\n", message));
            // The account line is written only when present, as the parser can produce a summary without
            // one.
            if (messageSummary.MessageAccount != null) {
                builder.Append(string.Format("Message-Account: {0}\r\n", messageSummary.MessageAccount.AsRequestUri()));
            }
            foreach (var line in messageSummary.MessageSummaryLines) {
                // Each count line reads class: new/old, so 3 new and 1 old messages give 3/1.
                builder.Append(string.Format("{0}: {1}/{2}", line.MessageContextClass.AsString(), line.NewMessages, line.OldMessages));
                // Urgent counts are appended only when either one is nonzero: 3/1 with urgent 1/0
                // becomes 3/1 (1/0), while urgent 0/0 adds nothing.
                if (line.UrgentNewMessages > 0 || line.UrgentOldMessages > 0) {
                    builder.Append(string.Format(" ({0}/{1})", line.UrgentNewMessages, line.UrgentOldMessages));
                }
                builder.Append("\r\n");
            }
            foreach (var header in messageSummary.OptionalMessageHeaders) {
                builder.Append(header);
                builder.Append("\r\n");
            }
            return builder.ToString();
        }
    }
}
