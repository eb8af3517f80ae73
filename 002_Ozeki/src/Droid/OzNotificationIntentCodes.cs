/*
 * Builds the broadcast action strings for notification taps and deletions from the Android package
 * name. The static constructor fills them on first use, and InitIntentCodes can replace them
 * later.
 */
using Android.Content;


namespace Ozeki.Droid
{
    public static class OzNotificationIntentCodes
    {
        private const string OnTapIntent = "OnTapIntent";
        private const string OnDeleteIntent = "OnDeleteIntent";

        static OzNotificationIntentCodes()
        {
            InitIntentCodes(Labeling.AndroidPackageName);
        }

        /// <summary>
        /// The name is used twice, so "pkg" gives "pkg.pkgOnTapIntent" and "pkg.pkgOnDeleteIntent".
        /// OzNotificationManager copies these values into its receiver filter when it first loads,
        /// so a change made after that no longer matches the filter.
        /// </summary>
        public static void InitIntentCodes(string ServiceName)
        {
            OzNotificationOnTapIntent = ServiceName + "." + ServiceName + OnTapIntent;
            OzNotificationOnDeleteIntent = ServiceName + "." + ServiceName + OnDeleteIntent;
        }



        public static string OzNotificationOnTapIntent { get; set; }
        public static string OzNotificationOnDeleteIntent { get; set; }

    }
}
