using System;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;

using Java.Util;
using Java.Security.Cert;

namespace Ozeki.Droid
{
    /// <summary>
    /// Static access to the Android context, notification manager, SMS and network receivers and
    /// the web server CA.
    /// </summary>
    public static class OzFrameworkAndroid
    {
        public static string LogCatTag = "OzekiAndroid_Service";
        private static readonly OzLogSource LogSource = OzLogSource.Create("OzFrameworkAndroid");
        
        /// <summary>
        /// Serial Port Profile UUID used at RFCOMM client/server socket establishment
        /// </summary>

        public static UUID UUIDForBluetooth = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// Access to Android OS' notification manager.
        /// </summary>
        public static NotificationManager NotificationManager { get; private set; }

        /// <summary>
        /// Access to the current Android execution context.
        /// </summary>
        public static Context AndroidExecutionContext { get { return Android.App.Application.Context;  } }

        /// <summary>
        /// Null unless GetSelfGeneratedCaCertificate found and parsed an issuer certificate.
        /// </summary>
        public static X509Certificate SelfGeneratedCA { get; private set; }

        private static bool Initialized = false;

        /// <summary>
        /// Initializes the Android execution context.
        /// </summary>
        public static void InitAndroidContext(object context)
        {
            try
            {
                OzLogger.Log(LogSource, LogLevel.Verbose, "Initializing Android execution context...");

                // The log line above is written on every call; only the first call does the setup.
                if (Initialized)
                    return;

                Initialized = true;

                // Until InitAndroidContext runs, NotificationManager is null and every notify call
                // fails.
                NotificationManager = (NotificationManager)AndroidExecutionContext.GetSystemService("notification");
                
            }
            catch 
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Android context initialization failed.");
            }                      
        }
        /// <summary>
        /// Loads the issuer CA certificate of the web server's signed certificate
        /// </summary>
        public static void GetSelfGeneratedCaCertificate()
        {
            try
            {
                // Reset first so any failure or missing issuer leaves it null rather than keeping
                // a stale certificate.
                SelfGeneratedCA = null;
                bool found;
                var conf = OzConfigManager.Instance.Select<OzConf_WebServer>("Webserver config", out found);
                // Only signed certificates have an issuer; any other certificate type leaves no
                // CA.
                var ozCertificateSigned = conf.Certificate as OzCertificateSigned;
                if (ozCertificateSigned == null)
                    return;

                if (ozCertificateSigned.Issuer == null)
                    return;

                CertificateFactory certificateFactory = CertificateFactory.GetInstance("X.509");

                using (FileStream ca = File.Open(ozCertificateSigned.Issuer.AbsoluteFilePath, FileMode.Open))
                {
                    SelfGeneratedCA = certificateFactory.GenerateCertificate(ca) as X509Certificate;
                }                  
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns an Android OS-specific bundle holding the current network condition configurations for sending SMS messages.
        /// </summary>
        public static Bundle GetAndroidCarrierConfigValues()
        {
            try
            {
                return Android.Telephony.SmsManager.Default.CarrierConfigValues;
            }
            catch
            {
                // An empty bundle makes IsDeliveryReportsEnabled fall back to true.
                return new Bundle();
            }
        }

        /// <summary>
        /// Returns true if the network conditions are configured to request receiving SMS delivery status reports.
        /// </summary>
        public static bool IsDeliveryReportsEnabled()
        {
            // Defaults to requesting reports when the carrier config does not say otherwise.
            var enable = true;
            var conf = GetAndroidCarrierConfigValues();

            if(conf != null)
            {
                if (conf.KeySet().Contains("enableSMSDeliveryReports"))
                    enable = conf.GetBoolean("enableSMSDeliveryReports");
            }

            return enable;
        }

        /// <summary>
        /// Registers the given receiver to Android's broadcast system and specifies it to handle SMS-SENT intents.
        /// </summary>
        public static bool RegisterSMSSubmitStateBroadcastReceiver(BroadcastReceiver receiver)
        {
            OzLogger.Log(LogSource, LogLevel.Verbose, "Registered Broadcast receiver for SMS submit state intents");

            // "SMS_SENT" and "SMS_DELIVERED" are app-defined actions, so senders must use exactly
            // these strings.
            return OzFrameworkAndroid.RegisterBroadcastReceiver(receiver, new IntentFilter("SMS_SENT"));
        }

        /// <summary>
        /// Registers the given receiver to Android's broadcast system and specifies it to handle SMS-RECEIVED intents.
        /// </summary>
        public static bool RegisterIncomingSMSBroadcastReceiver(BroadcastReceiver receiver)
        {
            OzLogger.Log(LogSource, LogLevel.Verbose, "Registered Broadcast receiver for incoming SMS intents");
            return OzFrameworkAndroid.RegisterBroadcastReceiver(receiver, new IntentFilter("android.provider.Telephony.SMS_RECEIVED"));
        }

        /// <summary>
        /// Registers the given receiver to Android's broadcast system and specifies it to handle SMS-DELIVERED intents.
        /// </summary>
        public static bool RegisterSMSDeliveryStateBroadcastReceiver(BroadcastReceiver receiver)
        {
            OzLogger.Log(LogSource, LogLevel.Verbose, "Registered Broadcast receiver for SMS delivery state intents");
            return OzFrameworkAndroid.RegisterBroadcastReceiver(receiver, new IntentFilter("SMS_DELIVERED"));
        }

        /// <summary>
        /// Registers the given receiver to Android's broadcast system and specifies it to handle NETWORK-CHANGED intents.
        /// </summary>
        public static bool RegisterNetworkChangedListener(BroadcastReceiver receiver)
        {
            OzLogger.Log(LogSource, LogLevel.Verbose, "Registered Broadcast receiver for Network change intents");

            return OzFrameworkAndroid.RegisterBroadcastReceiver(receiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        /// <summary>
        /// Registers the given broadcast receiver with the given filter to the Android OS' intent system.
        /// </summary>
        public static bool RegisterBroadcastReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // Returns false only when no context exists; registration errors from Android are not
            // caught.
            if (AndroidExecutionContext == null)
                return false;

            AndroidExecutionContext.RegisterReceiver(receiver, filter);
            return true;
        }

        /// <summary>
        /// Unregisters the given broadcast receiver from the Android OS' intent system.
        /// </summary>
        public static bool UnregisterBroadcastReceiver(BroadcastReceiver receiver)
        {
            if(AndroidExecutionContext == null)
                return false;

            AndroidExecutionContext.UnregisterReceiver(receiver);
            return true;
        }
    }
}
