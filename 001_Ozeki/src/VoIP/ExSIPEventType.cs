/*
 * Maps SIP event types to the lowercase event package names used in SIP text.
 */
namespace Ozeki.VoIP {

    public static class ExSIPEventType {

        public static string AsString(this SIPEventType eventType) {
            switch (eventType) {
                case SIPEventType.Dialog:
                    return "dialog";
                case SIPEventType.MessageSummary:
                    return "message-summary";
                case SIPEventType.Presence:
                    return "presence";
                // Unknown and any unlisted value return an empty string rather than throwing.
                case SIPEventType.Unknown:
                default:
                    return string.Empty;
            }
        }
    }
}
