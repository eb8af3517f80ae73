/*
 * Android implementation of the device description helper, installed as the shared instance by
 * TakeOver. It reports ARM and Android as fixed values. The version string combines the OS release
 * with the JVM "os.arch" property, which is read once at construction. Model, device type and
 * display name come from Android build data, settings and resources.
 */
using Android.OS;
using Ozeki.Platform.Ext.Android;
using System;
using System.Net;
using System.Text;

namespace Ozeki
{
    namespace Droid
    {
		public class OzDeviceDescriptionHelper_Android : OzDeviceDescriptionHelper
        {
			public

				static
				void TakeOver()
			{
				SetInstance((OzDeviceDescriptionHelper)new OzDeviceDescriptionHelper_Android());
			}

			string _archStr;

			public OzDeviceDescriptionHelper_Android()
			{
				ParseArch();
			}

			void ParseArch()
            {
				_archStr = Java.Lang.JavaSystem.GetProperty("os.arch");
            }

			public

				override
				CPUPlatform
				CPUArchitecture
			{
				// Returned as ARM whatever value _archStr holds.
				get { return CPUPlatform.ARM; }
			}

			public

				override
				OsType
				OsType
			{
				get { return OsType.Android; }
			}

			public

				override
				string
				DeviceName()
			{
				// Tries sources in order: secure device_name, system device_name, secure
				// bluetooth_name, then the DNS host name. The first non-empty value wins, and a
				// host name of "localhost" or an empty one falls back to "Unknown".
				string name = Android.Provider.Settings.Secure.GetString(OzFrameworkAndroid.AndroidExecutionContext.ContentResolver, "device_name");
                if (!string.IsNullOrEmpty(name))
                {
					return name;
                }
				name = Android.Provider.Settings.System.GetString(OzFrameworkAndroid.AndroidExecutionContext.ContentResolver, "device_name");
                if (!string.IsNullOrEmpty(name))
                {
					return name;
                }
				name = Android.Provider.Settings.Secure.GetString(OzFrameworkAndroid.AndroidExecutionContext.ContentResolver, "bluetooth_name");
                if (!string.IsNullOrEmpty(name))
                {
					return name;
                }
				name = System.Net.Dns.GetHostName();
                if (!string.IsNullOrEmpty(name) &&name != "localhost")
                {
					return name;
                }
				else
                {
					return "Unknown";
                }
			}

			protected override string GetVersionName()
            {
				// Example: release "13" with arch "aarch64" gives "Android 13 (aarch64)".
				return "Android " + Build.VERSION.Release + " (" + _archStr + ")";
			}

			public

				override
				string
				GetModelName()
			{
				// Only the manufacturer's first letter is changed by UpperFirst; the model is
				// appended as given.
				return OzCommonStrings.UpperFirst(Build.Manufacturer) + " " + Build.Model;
			}

			public

				override
				OzHardwareCategory
				GetDeviceType()
			{
				// isTablet is a boolean resource from the platform extension, so its value follows
				// the resources selected for the device's configuration.
				var isTablet = OzFrameworkAndroid.AndroidExecutionContext.Resources.GetBoolean(Ozeki.Platform.Ext.Android.Resource.Boolean.isTablet);

				if (isTablet)
				   return OzHardwareCategory.Tablet;
				else
				   return OzHardwareCategory.SmartPhone;
            }


			protected override string GetSystemInfo()
            {
				return string.Empty;
            }

            public override DateTime GetOsInstallationDate()
            {
				// No installation date is read here; the current time is returned on each call.
				return DateTime.Now;
            }
        }
    }
}
