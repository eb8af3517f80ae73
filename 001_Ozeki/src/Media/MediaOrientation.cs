/*
 * Converts media orientation between the enum and the text of the "orient" attribute. Unlike the
 * conference-type conversion, parsing never fails: anything unrecognised becomes Unknown, so
 * SDPAttributeFactory.CreateOrient always builds an attribute.
 */
namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Media orientation.
    /// </summary>
    public enum MediaOrientation
    {
        /// <summary>
        /// Unknown media orientation.
        /// </summary>
        Unknown,

        /// <summary>
        /// Portrait media orientation.
        /// </summary>
        Portrait,

        /// <summary>
        /// Seascape media orientation.
        /// </summary>
        Seascape,

        /// <summary>
        /// Landscape media orientation.
        /// </summary>
        Landscape
    }

    public static class MediaOrientationEx
    {
        public static string ToSDPValue(this MediaOrientation orientation)
        {
            switch (orientation)
            {
                case MediaOrientation.Portrait:
                    return "portrait";
                case MediaOrientation.Seascape:
                    return "seascape";
                case MediaOrientation.Landscape:
                    return "landscape";
                default:
                    // Unknown yields an empty string, so an attribute built from it prints as
                    // "a=orient:".
                    return "";
            }
        }

        public static MediaOrientation FromString(string val)
        {
            // Null returns Unknown here; an empty string also ends as Unknown, through the final
            // return.
            if (val == null)
            {
                return MediaOrientation.Unknown;
            }

            // Case-insensitive: "LANDSCAPE" becomes "landscape" and maps to Landscape.
            val = val.ToLower();
            if (val == "portrait")
            {
                return MediaOrientation.Portrait;
            }
            else if (val == "landscape")
            {
                return MediaOrientation.Landscape;
            }
            else if (val == "seascape")
            {
                return MediaOrientation.Seascape;
            }

            return MediaOrientation.Unknown;
        }
    }
}
