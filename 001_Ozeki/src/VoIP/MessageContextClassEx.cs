/*
 * Converts message context classes to and from their hyphenated lowercase text forms, as used in
 * message summary lines. AsString and FromString are inverses for every named class except
 * Unknown. Unknown renders as an empty string and is also the result for any unrecognized text.
 */
namespace Ozeki.VoIP {

    public static class MessageContextClassEx {

        public static string AsString(this MessageContextClass contextClass) {
            switch (contextClass) {
                case MessageContextClass.None:
                    return "none";
                case MessageContextClass.VoiceMessage:
                    return "voice-message";
                case MessageContextClass.FaxMessage:
                    return "fax-message";
                case MessageContextClass.PagerMessage:
                    return "pager-message";
                case MessageContextClass.MultimediaMessage:
                    return "multimedia-message";
                case MessageContextClass.TextMessage:
                    return "text-message";
                // Unknown and unlisted values render empty, so a summary line built from them
                // starts with ": " and no class name.
                case MessageContextClass.Unknown:
                default:
                    return string.Empty;
            }
        }

        public static MessageContextClass FromString(string str) {
            // Matching ignores case, so "Voice-Message" gives VoiceMessage. A null str throws when
            // it is lowercased.
            switch (str.ToLower()) {
                case "none":
                    return MessageContextClass.None;
                case "voice-message":
                    return MessageContextClass.VoiceMessage;
                case "fax-message":
                    return MessageContextClass.FaxMessage;
                case "pager-message":
                    return MessageContextClass.PagerMessage;
                case "multimedia-message":
                    return MessageContextClass.MultimediaMessage;
                case "text-message":
                    return MessageContextClass.TextMessage;
                default:
                    return MessageContextClass.Unknown;
            }
        }
    }
}
