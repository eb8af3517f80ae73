/*
 * Starts the app's kernel service in the foreground after the device finishes booting. It does
 * this only when the StartAfterPhoneBootup preference is on, every required runtime permission is
 * granted, and a service class can be resolved. A failed check logs and returns. The permission
 * and service-class checks also show a toast.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;
using Xamarin.Essentials;
using Resource = Ozeki.Platform.Ext.Android.Resource;

namespace Ozeki.Droid
{
	[BroadcastReceiver(Enabled = true)]
	[IntentFilter(new[] { Intent.ActionBootCompleted })]
	public class OzBootCompletedBroadcastReceiver : BroadcastReceiver
	{
		const string LOG_TAG = "Ozeki_BootCompleted";

		public override void OnReceive(Context context, Intent intent)
		{
			// Ignores any broadcast whose action is not boot completed.
			if (intent.Action != Intent.ActionBootCompleted)
				return;

			string appName = context.Resources.GetString(Resource.String.app_name);

			if (!shouldStart())
			{
				Log.Info(LOG_TAG, $"Autostart is turned off. {appName}");
				return;
			}

			if (!areAllPermissionsGranted())
			{
				Log.Warn(LOG_TAG, "All the permissions required to start the service are not granted. " + appName);
				Toast.MakeText(context, "All the permissions required to start the service are not granted. " + appName, ToastLength.Long)?.Show();
				return;
			}

			// A null result means no kernel service class could be resolved for this context.
			var serviceClass = OzKernelService.GetServiceClass(context);

			if (serviceClass == null)
			{
				Toast.MakeText(Android.App.Application.Context, "Failed to start Ozeki service", ToastLength.Long)?.Show();
				return;
			}

			Log.Info(LOG_TAG, $"Permissions granted, starting service... {appName}");

			Intent serviceIntent = new Intent(context, serviceClass);
			context.StartForegroundService(serviceIntent);
		}

		bool shouldStart()
		{
			// Xamarin.Essentials preference; it reads false when the key was never stored, so
			// autostart is off by default.
			return Preferences.Get("StartAfterPhoneBootup", false);
		}

		bool areAllPermissionsGranted()
		{
			// Below API 23 (Marshmallow), permissions are granted at install time, so the check is
			// skipped.
			if (Build.VERSION.SdkInt < BuildVersionCodes.M)
				return true;

			var context = Android.App.Application.Context;

			foreach (var permission in getPermissions())
			{
				var status = PermissionChecker.CheckSelfPermission(context, permission);
				// Stops at the first permission that is not granted; the remaining ones are not
				// checked.
				if (status != PermissionChecker.PermissionGranted)
				{
					Log.Warn(LOG_TAG, "Permission denied: " + permission);

					return false;
				}
			}

			return true;
		}

		string[] getPermissions()
		{
			var context = Android.App.Application.Context;
			var info = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Permissions);

			// Filter out not required permissions, status code = PackageManagerCompat.PermissionDeniedPackageRestricted. App must have them granted to be able to start
			var permissions = info.RequestedPermissions.Where(isPermissionRequested).ToArray();

			return permissions;
		}

		// Check whether the permission is one which needs to be asked from the user
		// Fixes PERMISSION_DENIED_PACKAGE_RESTRICTED issue
		bool isPermissionRequested(string permission)
		{
			// Skip CAMERA permission
			if (permission == Android.Manifest.Permission.Camera)
				return false;

			// Service can be started without this permission if the API level is lower than 28 (Android 9).
			if (Build.VERSION.SdkInt < BuildVersionCodes.P && (permission == Android.Manifest.Permission.ForegroundService))
				return false;

			// Every other requested permission counts, apart from the two exclusions above.
			return true;
		}
	}
}
