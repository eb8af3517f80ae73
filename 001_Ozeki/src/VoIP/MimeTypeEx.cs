/*
 * Maps the MimeType enum to a media type object and to its type/subtype string, and parses such
 * strings back into the enum. All three methods cover the same five values. For anything else,
 * AsMediaType falls back to text/plain, AsString to an empty string and FromString to Text_Plain.
 */
using System;

namespace Ozeki.VoIP
{
    public static class MimeTypeEx
    {
        public static VoIPMediaType AsMediaType(this MimeType mimeType)
        {
            // These defaults mean that an enum value without a case still gives text/plain.
            var type = "text";
            var subtype = "plain";

            switch (mimeType)
            {
                case MimeType.Text_Plain:
                    type = "text";
                    subtype = "plain";
                    break;

                case MimeType.Text_Html:
                    type = "text";
                    subtype = "html";
                    break;

                case MimeType.Application_SDP:
                    type = "application";
                    subtype = "sdp";
                    break;

                case MimeType.Application_DTMF:
                    type = "application";
                    subtype = "dtmf";
                    break;

                case MimeType.Application_MsgIsComposing:
                    type = "application";
                    subtype = "im-iscomposing+xml";
                    break;
            }

            return new VoIPMediaType(type, subtype);
        }

        public static String AsString(this MimeType mimeType)
        {
            switch (mimeType)
            {
                case MimeType.Text_Plain:
                    return "text/plain";
                case MimeType.Text_Html:
                    return "text/html";
                case MimeType.Application_SDP:
                    return "application/sdp";
                case MimeType.Application_DTMF:
                    return "application/dtmf";
                case MimeType.Application_MsgIsComposing:
                    return "application/im-iscomposing+xml";
                default:
                    // An enum value that is not listed gives an empty string here, while
                    // AsMediaType gives text/plain for it.
                    return "";
            }
        }

        public static MimeType FromString(String mimeType)
        {
            // mimeType must not be null. Matching is exact after lowercasing, so 'Text/HTML' gives
            // Text_Html, but a value with extra text such as a charset parameter falls to the
            // default.
            switch (mimeType.ToLower())
            {
                case "text/plain":
                {
                    return MimeType.Text_Plain;
                }

                case "text/html":
                {
                    return MimeType.Text_Html;
                }

                case "application/sdp":
                {
                    return MimeType.Application_SDP;
                }

                case "application/im-iscomposing+xml":
                {
                    return MimeType.Application_MsgIsComposing;
                }

                case "application/dtmf":
                {
                    return MimeType.Application_DTMF;
                }

                default:
                {
                    // Unknown strings are read as plain text, so AsString(FromString(x)) returns
                    // 'text/plain' for any x outside the five listed types.
                    return MimeType.Text_Plain;
                }
            }
        }
    }
}
