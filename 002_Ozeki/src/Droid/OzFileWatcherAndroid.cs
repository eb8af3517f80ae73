/*
 * Adapts the Android FileObserver to the IOzFileWatcher interface by watching one directory path.
 * OnEvent receives the native event codes and translates create, delete and close-after-write into
 * the OnCreated, OnDeleted and OnChanged events. The relative name that Android reports is joined
 * with the watched path to form the full path. StartWatcher and StopWatcher map onto StartWatching
 * and StopWatching. Subdirectories are never watched.
 */
using Android.OS;
using Android.Runtime;
using System;
using System.IO;

namespace Ozeki.Droid
{
    public class OzFileWatcherAndroid : FileObserver, IOzFileWatcher
    {
        private readonly string _path;

        public OzFileWatcherAndroid(string path, FileObserverEvents mask = FileObserverEvents.AllEvents)
            : base(path, mask)
        {
            _path = path;
        }

        public void StartWatcher()
        {
            this.StartWatching();
        }

        public void StopWatcher()
        {
            this.StopWatching();
        }

        /// <summary>
        /// Always reports false, and the setter discards its value, so callers cannot turn on
        /// recursive watching.
        /// </summary>
        public bool IncludeSubdirectories { get => false; set { } }

        public event EventHandler<OzFileWatcherEventArgs> OnChanged;
        public event EventHandler<OzFileWatcherEventArgs> OnCreated;
        public event EventHandler<OzFileWatcherEventArgs> OnDeleted;
        public event EventHandler<OzFileWatcherRenamedArgs> OnRenamed;

        /// <summary>
        /// Event codes other than the five listed cases fall through the switch and raise nothing.
        /// </summary>
        public override void OnEvent([GeneratedEnum] FileObserverEvents e, string path)
        {
            switch (e)
            {
                // Other events not supported yet: MoveSelf, Attrib, ..
                case FileObserverEvents.MovedTo:
                // A file moved into the watched directory is reported the same way as a newly
                // created one.
                case FileObserverEvents.Create:
                    CaseOfCreate(path);
                    break;
                case FileObserverEvents.MovedFrom:
                // A file moved out of the watched directory is reported the same way as a deleted
                // one.
                case FileObserverEvents.Delete:
                    CaseOfDelete(path);
                    break;
                // Changes are reported only when a writer closes the file, not on every write, so
                // one save produces one OnChanged.
                case FileObserverEvents.CloseWrite:
                    CaseOfModify(path);
                    break;
            }
        }

        private void CaseOfCreate(string path)
        {
            // Events that carry no file name are dropped without raising anything, and the same
            // check repeats in the delete and modify paths.
            if (string.IsNullOrEmpty(path))
                return;

            var args = new OzFileWatcherEventArgs(WatcherChangeTypes.Created, GenerateFullPath(path), path);
            OzEventArgsExtension.Raise(OnCreated, this, args);
        }

        private void CaseOfDelete(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            var args = new OzFileWatcherEventArgs(WatcherChangeTypes.Deleted, GenerateFullPath(path), path);
            OzEventArgsExtension.Raise(OnDeleted, this, args);
        }

        private void CaseOfModify(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            var args = new OzFileWatcherEventArgs(WatcherChangeTypes.Changed, GenerateFullPath(path), path);
            OzEventArgsExtension.Raise(OnChanged, this, args);
        }

        /// <summary>
        /// For example, a watched path "/data/app/files" and a reported name "a.txt" give
        /// "/data/app/files/a.txt".
        /// </summary>
        private string GenerateFullPath(string fileName)
        {
            return Path.Combine(_path, fileName);
        }

        /// <summary>
        /// Hides the base Dispose rather than overriding it, so this version runs only when called
        /// through this class type, and it only stops watching.
        /// </summary>
        public new void Dispose()
        {
            StopWatcher();
        }
    }
}
