/*
 * Writes a byte array received through a start intent into the public Downloads folder on a worker
 * thread, with notifications tracking the work. OnStartCommand reads the file name and data
 * extras, posts a foreground "saving" notification, then hands off to saveFile on a new thread.
 * saveFile writes the file under a path obtained from OzFileManager, posts a saved or failed
 * notification, and stops the service. _notificationID is set in OnCreate and shared by the
 * notification helpers, so the foreground notice and the result notice get different IDs.
 */
using System;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Resource = Ozeki.Platform.Ext.Android.Resource;

namespace Ozeki.Droid
{
	/// <summary>
	/// Background service for saving files.
	/// </summary>
	[Service]
	public class OzBackgroundServiceFileSave : Service
	{
		/// <summary>
		/// Intent extra keys that callers must set: the file name as a string and the content as a
		/// byte array.
		/// </summary>
		public const string EXTRA_FILE_NAME = "file_name";
		public const string EXTRA_DATA = "data";

		int _notificationID;
		NotificationManager _notificationManager;

		void showNotif_SavingFile(string fileName)
		{
			string title = fileName;
			string text = "Saving file...";
			int icon = Android.Resource.Drawable.StatSysDownload;
			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																					icon,
																					title, text,
																					null,
																					text,
																					false,
																					true,
																					OzNotificationType.DownloadProgress);
			builder.SetCategory(Notification.CategoryProgress);
			Notification notif = builder.Build();
			// Post-increment: with _notificationID starting at 4, the foreground notice uses ID 4
			// and the field becomes 5.
			base.StartForeground(_notificationID++, notif);
		}

		void showNotif_FileSaved(string fileName, byte[] data)
		{
			// Shown with the default fixed-point format, e.g. 1536 bytes becomes 1.50 KB in a
			// culture that uses two decimals.
			float fileSizeKB = data.Length / 1024f;
			string title = fileName;
			string text = "File saved • " + fileSizeKB.ToString("f") + " KB";
			int icon = Android.Resource.Drawable.StatSysDownloadDone;
			Intent intent = new Intent("android.intent.action.VIEW_DOWNLOADS");
			var pending = PendingIntent.GetActivity(this.BaseContext, 0, intent, PendingIntentFlags.UpdateCurrent);
			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																					icon,
																					title, text,
																					pending,
																					text,
																					true,
																					false,
																					OzNotificationType.DownloadComplete);
			builder.SetCategory(Notification.CategoryProgress);
			Notification notif = builder.Build();
			// Uses _notificationID + 1, e.g. 6 after one start, so it does not reuse the
			// foreground ID 4.
			_notificationManager.Notify(_notificationID + 1, notif);
		}

		void showNotif_SaveFailed(string fileName)
		{
			string title = fileName;
			string text = "File save failed";
			int icon = Android.Resource.Drawable.StatSysWarning;
			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																					icon,
																					title, text,
																					null, text, true, false,
																					OzNotificationType.DownloadComplete);
			builder.SetCategory(Notification.CategoryProgress);
			Notification notif = builder.Build();
			_notificationManager.Notify(_notificationID + 1, notif);
		}

		void showNotif(string title, string contentText, int smallIconId)
		{
			Intent intent = new Intent("android.intent.action.VIEW_DOWNLOADS");
			var pendingIntent = PendingIntent.GetActivity(this.BaseContext, 0, intent, PendingIntentFlags.UpdateCurrent);

			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																					smallIconId,
																					title, contentText,
																					pendingIntent, contentText, true, false
																					, OzNotificationType.Unknown);
			builder.SetCategory(Notification.CategoryProgress);
			// Unlike the other helpers, this one posts through OzNotificationManager instead of
			// the service's own NotificationManager, and with type Unknown.
			OzNotificationManager.ShowDownloadNotification(builder.Build());
		}

		/// <summary>
		/// Saves the given file and notifies the user about the saving's process.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="data"></param>
		void saveFile(string fileName, byte[] data)
		{
			try
			{
				string path = OzFileManager.UniqueFileNameFirstPossible(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, Android.OS.Environment.DirectoryDownloads), fileName);
				File.WriteAllBytes(path, data);

				// The name is taken back from the chosen path because it can differ from the
				// requested fileName.
				string fileName2 = Path.GetFileName(path);
				showNotif_FileSaved(fileName2, data);
			}
			catch (Exception)
			{
				showNotif_SaveFailed(fileName);
			}

			// Reached after both success and failure, so the service stops either way.
			this.StopSelf();
		}

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		public override void OnCreate()
		{
			base.OnCreate();
			_notificationID = 4;
			_notificationManager = (NotificationManager)BaseContext.GetSystemService(Context.NotificationService);
		}

		public override StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId)
		{
			string fileName = intent.GetStringExtra(EXTRA_FILE_NAME);
			// Both extras are read here on the main thread, and the lambda captures them for the
			// worker thread.
			byte[] data = intent.GetByteArrayExtra(EXTRA_DATA);
			showNotif_SavingFile(fileName);
			new Thread(() => { this.saveFile(fileName, data); }).Start();

			return base.OnStartCommand(intent, flags, startId);
		}
	}
}
