namespace Ozeki.Droid
{
    /// <summary>
    /// The Android sound player feature: the features that make sounds (vision beeps) depend on it.
    /// </summary>
    [OzA_NiceTypeName("Android sound player")]
    public class OzFeatureSoundPlayerAndroid : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureSoundPlayerAndroid _instance;

        public static OzFeatureSoundPlayerAndroid Instance
        {
            get
            {
                lock (_sync)
                    return _instance ?? (_instance = new OzFeatureSoundPlayerAndroid());
            }
        }

        protected OzFeatureSoundPlayerAndroid()
        {
        }
    }
}
