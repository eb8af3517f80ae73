/*
 * Kinds of notification passed to OzNotificationManager.CreateNotification by the file services.
 */
namespace Ozeki.Droid
{
	public enum OzNotificationType
	{
		Message = 1,
		ServiceTray = 2,
		Unknown = 4,
		DownloadProgress = 5,
		DownloadComplete = 6,
	}
}
