using System;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// A camera: Start streams its pictures through VideoChannel (and its sound, if it has any,
    /// through AudioChannel), Stop ends it; each change of State is told by CameraStateChanged.
    /// </summary>
    public interface ICamera : IDisposable
    {
        CameraState State { get; }

        OzResolution Resolution { get; set; }

        IAudioSender AudioChannel { get; }

        IVideoSender VideoChannel { get; }

        event EventHandler<CameraStateEventArgs> CameraStateChanged;

        void Start();

        void Stop();
    }
}
