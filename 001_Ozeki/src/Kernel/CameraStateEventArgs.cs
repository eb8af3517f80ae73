using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// The new state of a camera.
    /// </summary>
    public class CameraStateEventArgs : EventArgs
    {
        public CameraState State { get; }

        public CameraStateEventArgs(CameraState state)
        {
            State = state;
        }
    }
}
