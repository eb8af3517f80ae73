using System;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A file that was created, changed or deleted.
    /// </summary>
    public class OzFileWatcherEventArgs : EventArgs
    {
        public WatcherChangeTypes ChangeType { get; }
        public string FullPath { get; }
        public string Name { get; }

        public OzFileWatcherEventArgs(WatcherChangeTypes changeType, string fullPath, string name)
        {
            ChangeType = changeType;
            FullPath = fullPath;
            Name = name;
        }
    }
}
