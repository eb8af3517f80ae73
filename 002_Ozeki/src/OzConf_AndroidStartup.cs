/*
 * Configuration object for Android startup options, shown in the settings form on the General tab
 * in the Boot group. Its two boolean settings are not held in the object: each property reads and
 * writes a Xamarin.Essentials preference under a fixed key and defaults to false. The values
 * therefore persist apart from the configuration's own serialization, and other code can read them
 * by key.
 */
using Ozeki.Platform.Ext.Android;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    namespace Droid
    {
        [Serializable]
        [DataContract(Namespace = "Ozeki", Name = "OzConf_AndroidStartup")]
        [OzA_NiceTypeName("Android startup")]
        [OzA_Icon("OzServiceConfig_icon.svg")]
        [OzA_FormHeader(DescriptionLabel = "Setup Android related settings.")]
        public class OzConf_AndroidStartup : OzConf, IOzUpdateNotification
        {
            /// <summary>
            /// These keys are public so that other code can read the same preferences directly;
            /// changing a key orphans values saved under the old one.
            /// </summary>
            public const string PERFERENCE_KEY_START_AFTER_PHONE_BOOTUP = "StartAfterPhoneBootup";
            public const string PERFERENCE_KEY_SAVE_LOG_TO_STORAGE = "SaveLogToStorage";

            public const string ConfigurationName = "Android startup";

            protected override string GetCaption()
            {
                return ConfigurationName;
            }

            [OzA_Form(TabPage = "General", GroupBox = "Boot", After = "Start with phone",
                 Label = "", Description = "Check if the application should start after phone bootup.")]
            public bool StartAfterPhoneBootup
            {
                get { return Xamarin.Essentials.Preferences.Get(PERFERENCE_KEY_START_AFTER_PHONE_BOOTUP, false); }
                set { Xamarin.Essentials.Preferences.Set(PERFERENCE_KEY_START_AFTER_PHONE_BOOTUP, value); }
            }

            [OzA_Form(TabPage = "General", GroupBox = "Boot", After = "Save log to storage",
                 Label = "", Description = "Check if the log entries should be saved to storage. Restarting the service is required for the settings to take effect.")]
            public bool SaveLogToStorage
            {
                // Per the form description, a change takes effect only after the service restarts;
                // the setter only stores the value.
                get { return Xamarin.Essentials.Preferences.Get(PERFERENCE_KEY_SAVE_LOG_TO_STORAGE, false); }
                set { Xamarin.Essentials.Preferences.Set(PERFERENCE_KEY_SAVE_LOG_TO_STORAGE, value); }
            }

            /// <summary>
            /// ConfigurationName serves both as the base configuration name and as the caption
            /// returned by GetCaption.
            /// </summary>
            public OzConf_AndroidStartup() : base(ConfigurationName)
            {

            }
        }
    }
}
