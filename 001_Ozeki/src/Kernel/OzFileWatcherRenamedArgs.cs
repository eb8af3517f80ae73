/*
 * A rename event: the change type is always Renamed, and the path before the rename is carried
 * beside the new path and name.
 */
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A file that was renamed.
    /// </summary>
    public class OzFileWatcherRenamedArgs : OzFileWatcherEventArgs
    {
        public string OldFullPath { get; }

        public OzFileWatcherRenamedArgs(string fullPath, string name, string oldFullPath)
            : base(WatcherChangeTypes.Renamed, fullPath, name)
        {
            OldFullPath = oldFullPath;
        }
    }
}
