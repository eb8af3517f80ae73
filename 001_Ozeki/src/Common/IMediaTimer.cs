using System;

namespace Ozeki.Common
{
    /// <summary>
    /// A periodic timer for media work: Tick is raised every Period milliseconds once started.
    /// </summary>
    public interface IMediaTimer
    {
        int Period { get; set; }

        event EventHandler Tick;

        void Start();
    }
}
