namespace Ozeki.Droid
{
    /// <summary>
    /// The program's tray icon on Android: the notifications of OzNotificationManager.
    /// </summary>
    public class OzTrayIconAndroid
    {
    }
}
