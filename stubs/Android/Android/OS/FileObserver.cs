// Stand-in for the Android API: Android.OS.FileObserver over System.IO.FileSystemWatcher.
using System.IO;

namespace Android.OS
{
    /// <summary>
    /// Watches one folder (not its subfolders) and reports events with the file's name relative to it.
    /// A change is reported as CloseWrite, a rename as MovedFrom and MovedTo.
    /// </summary>
    public abstract class FileObserver : Java.Lang.Object
    {
        readonly string _path;
        readonly FileObserverEvents _mask;
        FileSystemWatcher _watcher;

        protected FileObserver(string path, FileObserverEvents mask)
        {
            _path = path;
            _mask = mask;
        }

        public abstract void OnEvent(FileObserverEvents e, string path);

        public void StartWatching()
        {
            if (_watcher != null)
                return;

            _watcher = new FileSystemWatcher(_path);
            _watcher.Created += (s, e) => raise(FileObserverEvents.Create, e.Name);
            _watcher.Deleted += (s, e) => raise(FileObserverEvents.Delete, e.Name);
            _watcher.Changed += (s, e) => raise(FileObserverEvents.CloseWrite, e.Name);
            _watcher.Renamed += (s, e) =>
            {
                raise(FileObserverEvents.MovedFrom, e.OldName);
                raise(FileObserverEvents.MovedTo, e.Name);
            };
            _watcher.EnableRaisingEvents = true;
        }

        public void StopWatching()
        {
            _watcher?.Dispose();
            _watcher = null;
        }

        void raise(FileObserverEvents e, string name)
        {
            if ((_mask & e) != 0)
                OnEvent(e, name);
        }

        public override void Dispose()
        {
            StopWatching();
        }
    }
}
