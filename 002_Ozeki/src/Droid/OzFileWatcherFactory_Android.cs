/*
 * Installs an Android file-watcher factory through TakeOver; each watcher it creates is an
 * OzFileWatcherAndroid on the given path that listens for all FileObserver events.
 */
using Android.OS;
using Ozeki.Platform.Ext.Android;

namespace Ozeki.Droid
{
    public class OzFileWatcherFactory_Android : OzFileWatcherFactory
    {
        public static void TakeOver()
        {
            OzFileWatcherFactory.SetInstance(new OzFileWatcherFactory_Android());
        }

        public override IOzFileWatcher CreateFileWatcher(string filePath, string filter = "*.*")
        {
            return new OzFileWatcherAndroid(filePath, FileObserverEvents.AllEvents);
        }
    }
}
