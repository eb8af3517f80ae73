namespace Ozeki
{
    /// <summary>
    /// Makes file watchers of the platform's kind. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzFileWatcherFactory
    {
        public static OzFileWatcherFactory Instance { get; private set; }

        public static void SetInstance(OzFileWatcherFactory instance)
        {
            Instance = instance;
        }

        public abstract IOzFileWatcher CreateFileWatcher(string filePath, string filter = "*.*");
    }
}
