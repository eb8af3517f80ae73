using System;

namespace Ozeki
{
    /// <summary>
    /// Reports changes of the files in a folder.
    /// </summary>
    public interface IOzFileWatcher : IDisposable
    {
        bool IncludeSubdirectories { get; set; }

        event EventHandler<OzFileWatcherEventArgs> OnChanged;
        event EventHandler<OzFileWatcherEventArgs> OnCreated;
        event EventHandler<OzFileWatcherEventArgs> OnDeleted;
        event EventHandler<OzFileWatcherRenamedArgs> OnRenamed;

        void StartWatcher();
        void StopWatcher();
    }
}
