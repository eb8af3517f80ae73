/*
 * Holds the counts for one message context class: new and old messages plus their urgent subsets.
 */
namespace Ozeki.VoIP {
    using System;

    public sealed class MessageSummaryLine : EventArgs {
        public MessageContextClass MessageContextClass { get; private set; }
        public int NewMessages { get; private set; }
        public int OldMessages { get; private set; }
        public int UrgentNewMessages { get; private set; }
        public int UrgentOldMessages { get; private set; }

        public MessageSummaryLine(MessageContextClass contextClass, int newMessages, int oldMessages, int urgentNewMessages, int urgentOldMessages) {
            MessageContextClass = contextClass;
            NewMessages = newMessages;
            OldMessages = oldMessages;
            UrgentNewMessages = urgentNewMessages;
            UrgentOldMessages = urgentOldMessages;
        }

        /// <summary>
        /// The three-argument form sets both urgent counts to zero, and the builder then leaves out
        /// the urgent part of the line.
        /// </summary>
        public MessageSummaryLine(MessageContextClass contextClass, int newMessages, int oldMessages)
            : this(contextClass, newMessages, oldMessages, 0, 0) {
        }
    }
}
