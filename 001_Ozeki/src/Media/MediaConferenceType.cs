/*
 * Maps conference types between the enum and the text of the SDP "type" attribute, in both
 * directions. ToSDPValue gives the text written after "a=type:". FromString turns parsed text back
 * into a type, or into null when it cannot, and SDPAttributeFactory.CreateType rejects that null
 * with an exception.
 */
namespace Ozeki.Media
{
    using System;

    public enum MediaConferenceType
    {
        /// <summary>
        /// Unknown conference type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Broadcast conference type.
        /// </summary>
        Broadcast,

        /// <summary>
        /// Meeting conference type.
        /// </summary>
        Meeting,

        /// <summary>
        /// Moderated conference type.
        /// </summary>
        Moderated,

        /// <summary>
        /// Test conference type.
        /// </summary>
        Test,

        /// <summary>
        /// H332 conference type.
        /// </summary>
        H332
    }

    public static class MediaConferenceTypeEx
    {
        public static string ToSDPValue(this MediaConferenceType orientation)
        {
            switch (orientation)
            {
                case MediaConferenceType.Broadcast:
                    return "broadcast";
                case MediaConferenceType.Meeting:
                    return "meeting";
                case MediaConferenceType.Moderated:
                    return "moderated";
                case MediaConferenceType.Test:
                    return "test";
                case MediaConferenceType.H332:
                    // Written in upper case; FromString lowercases its input and compares against
                    // "h332", so this value round-trips.
                    return "H332";
                // Unknown has no SDP text and yields an empty string, so an attribute built from
                // it prints as "a=type:".
                default:
                    return "";
            }
        }

        public static MediaConferenceType? FromString(string val)
        {
            if (String.IsNullOrEmpty(val))
            {
                return null;
            }

            // Matching is case-insensitive: "Meeting" becomes "meeting" and maps to Meeting.
            // Unknown is never returned here; unrecognised text reaches the final null.
            val = val.ToLower();
            if (val == "broadcast")
            {
                return MediaConferenceType.Broadcast;
            }
            else if (val == "meeting")
            {
                return MediaConferenceType.Meeting;
            }
            else if (val == "moderated")
            {
                return MediaConferenceType.Moderated;
            }
            else if (val == "test")
            {
                return MediaConferenceType.Test;
            }
            else if (val == "h332")
            {
                return MediaConferenceType.H332;
            }

            return null;
        }
    }
}
