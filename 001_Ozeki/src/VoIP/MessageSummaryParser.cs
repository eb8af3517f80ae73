/*
 * Parses a message summary body whose lines are separated by CRLF into a MessageSummary. The first
 * line must be a Messages-Waiting line with a yes or no value, or the whole parse returns null.
 * The second line is taken as the account when it parses as one. Each remaining line becomes a
 * count line if it fits the counts pattern, and any other non-empty line is kept verbatim as an
 * optional header.
 */
namespace Ozeki.VoIP {
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public sealed class MessageSummaryParser {
        public MessageSummary Parse(string message) {
            var list = new List<MessageSummaryLine>();
            var otherPart = new List<string>();
            var lines = Regex.Split(message, "\r\n");
            if (lines.Length == 0) {
                return null;
            }
            if (!lines[0].ToLower().StartsWith("messages-waiting")) {
                return null;
            }

            var waiting = PMessagesWaiting(lines[0]);
            if (waiting == null) {
                return null;
            }
            // A body holding only the waiting line gives a summary with a null account and empty
            // lists.
            if (lines.Length == 1) {
                return new MessageSummary(waiting.Value, null, list, otherPart);
            }
            var index = 1;
            // If the second line is not an account line, the loop starts at it and treats it like
            // any other line.
            var messageAccount = PMessageAccount(lines[1]);
            if (messageAccount != null) {
                index = 2;
            }
            for (var i = index; i < lines.Length; i++) {
                var line = lines[i];
                var parsedLine = PMessageSummaryLine(line);
                if (parsedLine != null) {
                    list.Add(parsedLine);
                } else if (!string.IsNullOrEmpty(line)) {
                    otherPart.Add(line);
                }
            }
            return new MessageSummary(waiting.Value, messageAccount, list, otherPart);
        }

        private bool? PMessagesWaiting(string line) {
            // Splitting on every colon means a value that contains another colon yields more than
            // two parts and is rejected.
            var split = line.Split(':');
            if (split.Length != 2) {
                return null;
            }
            var valueCaseInvariant = split[1].Trim().ToLower();
            if (valueCaseInvariant == "yes") {
                return true;
            } else if (valueCaseInvariant == "no") {
                return false;
            } else {
                return null;
            }
        }

        private SIPAddress PMessageAccount(string line) {
            string str = null;
            // A line that does not start with message-account leaves str null, so no address is
            // created and null is returned.
            if (line.ToLower().StartsWith("message-account")) {
                if (!line.Contains(":")) {
                    return null;
                }
                str = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            if (!string.IsNullOrEmpty(str)) {
                return SIPAddress.Create(str);
            }
            return null;
        }

        private MessageSummaryLine PMessageSummaryLine(string p) {
            char[] splitArray = { ':', '(', ')', '/' };
            // Colons, parentheses and slashes all act as separators, so "voice-message: 2/5 (1/0)"
            // splits into "voice-message", " 2", "5 ", "1" and "0". TryParse accepts the
            // surrounding spaces.
            var bits = p.Split(splitArray, StringSplitOptions.RemoveEmptyEntries);
            if (bits.Length != 3 && bits.Length != 5) {
                return null;
            }
            // An unrecognized class name does not reject the line; the line is kept with the class
            // Unknown. bits[0] is not trimmed, so a name with leading spaces also gives Unknown.
            var cc = MessageContextClassEx.FromString(bits[0]);
            int newMessages = -1;
            int oldMessages = -1;
            if (!int.TryParse(bits[1], out newMessages)) {
                return null;
            }
            if (!int.TryParse(bits[2], out oldMessages)) {
                return null;
            }
            if (bits.Length == 5) {
                int urgentNewMessages = -1;
                int urgentOldMessages = -1;
                if (!int.TryParse(bits[3], out urgentNewMessages)) {
                    return null;
                }
                if (!int.TryParse(bits[4], out urgentOldMessages)) {
                    return null;
                }
                return new MessageSummaryLine(cc, newMessages, oldMessages, urgentNewMessages, urgentOldMessages);
            } else {
                return new MessageSummaryLine(cc, newMessages, oldMessages);
            }
        }
    }
}
