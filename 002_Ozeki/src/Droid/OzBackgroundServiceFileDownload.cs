using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Java.Net;
using Java.Security;
using Javax.Net.Ssl;

using Android.Content;
using Android.OS;
using Resource = Ozeki.Platform.Ext.Android.Resource;

namespace Ozeki.Droid
{
	/// <summary>
	/// Background service for downloading files.
	/// WARNING: Java.Net.Url and Java.Net.UrlConnection are used instead of .NET's System.Net.WebClient, WebRequest
	/// since it provides better performance and compatibility (old .NET .NET Framework has bugs in it causing
	/// exceptions in certain cases).
	/// </summary>
	[Service]
	public class OzBackgroundServiceFileDownload : Service
	{
		public const string EXTRA_URL = "url";

		int _notificationID;
		NotificationManager _notificationManager;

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
			string url = intent.GetStringExtra(EXTRA_URL);
			if (string.IsNullOrEmpty(url))
				return base.OnStartCommand(intent, flags, startId);

			string dir = intent.GetStringExtra("dir");
			if (string.IsNullOrEmpty(dir))
				dir = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, Android.OS.Environment.DirectoryDownloads);

			string fileName = this.getFileNameFromUrl(url);
			showNotif_DownloadingFile(fileName);

			new Thread(() => { this.download(url, dir, fileName); }).Start();

			return base.OnStartCommand(intent, flags, startId);
		}

		/// <summary>
		/// Returns the name of the file from the URL.
		/// e.g. from http://files.example/files/estreamstream.stream returns estreamstream.stream
		/// If the URL is a call to a download servlet with the form http://127.0.0.1:15090/OzDfsFileDownload?act=1&dir=files&file=estream_doc.pdf
		/// it returns estream_doc.pdf
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		string getFileNameFromUrl(string url)
		{
			string fileName = Path.GetFileName(url);
			if (fileName.Contains("&file="))
				fileName = fileName.Split(new string[] { "&file=" }, StringSplitOptions.RemoveEmptyEntries).Last();
			fileName = OzHttpUtility.UrlDecode(fileName);

			return fileName;
		}

		/// <summary>
		/// Downloads the file to the given directory.
		/// </summary>
		void download(string url, string dir, string fileName)
		{
			try
			{
				var urlConnection = createUrlConnection(url);

				string fullPath = OzFileManager.UniqueFileNameFirstPossible(dir, fileName); // This is the path which contains the (1), (2)... chars
				int dataLength = doDownload(urlConnection, fullPath);

				urlConnection.Dispose();

				if (dataLength == 0)
				{
					showNotif_DownloadFailed(fileName);
				}
				else
				{
					var manager = DownloadManager.FromContext(this.BaseContext);
					string mimeType = OzHTTPContentType.GetMimeType(Path.GetExtension(fileName));

					string appName = Resources.GetString(Resource.String.app_name);
					manager.AddCompletedDownload(fileName, $"Downloaded from {appName}", true, mimeType, fullPath, dataLength, false);

					string fileName2 = Path.GetFileName(fullPath); // This returns the new file name containing the (1), (2)... chars
					showNotif_FileDownloaded(fileName2, dataLength);
				}
			}
			catch
			{
				showNotif_DownloadFailed(fileName);
			}

			this.StopSelf();
		}

		/// <summary>
		/// Downloads the content from the URLConnection to a new file at the given path.
		/// </summary>
		/// <returns>The total length of the downloaded data.</returns>
		/// <param name="connection">The connection which is used to access the data.</param>
		/// <param name="path">The path where the downloaded data will be written, e.g. downloads/doc.pdf.</param>
		int doDownload(URLConnection connection, string path)
		{
			var buffer = new byte[1024];
			int totalLength = 0;

			using (var fs = System.IO.File.Open(path, FileMode.CreateNew))
			{
				int length;
				do
				{
					length = connection.InputStream.Read(buffer, 0, 1024);
					fs.Write(buffer, 0, length);
					totalLength += length;
				}
				while (length > 0);
			}

			return totalLength;
		}

		void showNotif_DownloadingFile(string fileName)
		{
			string title = fileName;
			string text = "Downloading file...";
			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																				Android.Resource.Drawable.StatSysDownload,
																				title, text,
																				null,
																				text,
																				false,
																				true,
																				OzNotificationType.DownloadProgress);
			builder.SetCategory(Notification.CategoryProgress);
			Notification notif = builder.Build();

			base.StartForeground(_notificationID++, notif);
		}

		/// <summary>
		/// NOTE: The sent file is already added to the Downloads table by the DownloadManager.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="dataLength"></param>
		void showNotif_FileDownloaded(string fileName, int dataLength)
		{
			float fileSizeKB = dataLength / 1024f;
			string title = fileName;
			string text = "File downloaded • " + fileSizeKB.ToString("f") + " KB";
			Intent intent = new Intent("android.intent.action.VIEW_DOWNLOADS");
			var pending = PendingIntent.GetActivity(this.BaseContext, 0, intent, PendingIntentFlags.UpdateCurrent);
			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																					Android.Resource.Drawable.StatSysDownloadDone,
																					title, text,
																					pending,
																					text,
																					true,
																					false,
																					OzNotificationType.DownloadComplete);
			builder.SetCategory(Notification.CategoryProgress);
			Notification notif = builder.Build();

			_notificationManager.Notify(_notificationID + 1, notif);
		}

		void showNotif_DownloadFailed(string fileName)
		{
			string title = fileName;
			string text = "Download failed";
			Notification.Builder builder = OzNotificationManager.CreateNotification(Resource.Mipmap.OzCubeIcon,
																					Android.Resource.Drawable.StatSysWarning,
																					title, text,
																					null,
																					text,
																					true,
																					false,
																					OzNotificationType.DownloadComplete);
			builder.SetCategory(Notification.CategoryProgress);
			Notification notif = builder.Build();

			_notificationManager.Notify(_notificationID + 1, notif);
		}

		/// <summary>
		/// Creates a new Java.Net.URLConnection. It is either a HttpUrlConnection or a HttpsUrlConnection depending on the rawUrl's protocol.
		/// If it is a HttpsUrlConnection, it will use our TrustManager for TLS/SSL to verify the server.
		/// This is used instead of .NET's System.Net.WebClient which is slow and may cause an InvalidOperationException (.NET Framework's HttpWebRequest bug).
		/// </summary>
		/// <param name="rawUrl"></param>
		/// <returns></returns>
		URLConnection createUrlConnection(string rawUrl)
		{
			var url = new Java.Net.URL(rawUrl);
			URLConnection connection = url.OpenConnection();

			if (connection is HttpsURLConnection)
			{
				var httpsConnection = (HttpsURLConnection)connection;

				// If self signed certificate is allowed, override the original truststore, so that we trust our self generated certificate that was signed
				// with our self generated private CA certificate
				if (OzFrameworkAndroid.SelfGeneratedCA != null)
				{
					// Set host name verifier, so that we can use self generated certificate (that does not match the ip address);
					// other certificates keep the default host name check
					httpsConnection.HostnameVerifier = new OzHostNameVerifierMock();

					KeyStore keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
					keyStore.Load(null, null);
					keyStore.SetCertificateEntry("ca", OzFrameworkAndroid.SelfGeneratedCA);

					var tmf = Javax.Net.Ssl.TrustManagerFactory.GetInstance(Javax.Net.Ssl.TrustManagerFactory.DefaultAlgorithm);
					tmf.Init(keyStore);

					var context = Javax.Net.Ssl.SSLContext.GetInstance("TLS");
					context.Init(null, tmf.GetTrustManagers(), null);

					httpsConnection.SSLSocketFactory = context.SocketFactory;
				}
			}

			return connection;
		}

	}
}
