/*
 * Carries the contents of a message summary body: the waiting flag, the account address, per-class
 * count lines and any extra header lines. All values are fixed at construction.
 */
namespace Ozeki.VoIP {
    using System;
    using System.Collections.Generic;

    public sealed class MessageSummary : EventArgs {
        public bool MessageWaiting { get; private set; }
        public SIPAddress MessageAccount { get; private set; }
        public IEnumerable<MessageSummaryLine> MessageSummaryLines { get; private set; }
        public IEnumerable<string> OptionalMessageHeaders { get; private set; }

        public MessageSummary(bool messageWaiting, SIPAddress messageAccount,
            IEnumerable<MessageSummaryLine> messageSummaryLines, IEnumerable<string> optionalMessageHeaders) {
            MessageWaiting = messageWaiting;
            MessageAccount = messageAccount;
            MessageSummaryLines = messageSummaryLines;
            OptionalMessageHeaders = optionalMessageHeaders;
        }

        public string Serialize() {
            // Serialization is delegated to MessageSummaryBuilder, so the text layout is defined
            // there.
            return MessageSummaryBuilder.ToBody(this);
        }
    }
}
