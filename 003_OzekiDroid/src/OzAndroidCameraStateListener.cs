using System;
using System.Threading;
using Android.Hardware.Camera2;
using Ozeki.Camera;

namespace Ozeki.Droid
{
    /// <summary>
    /// Hears the camera open, fail or go away. CameraAvailable is set when the open has come to an
    /// end either way; OnCameraOpened gives the opened camera.
    /// </summary>
    internal class OzAndroidCameraStateListener : CameraDevice.StateCallback
    {
        public ManualResetEventSlim CameraAvailable { get; } = new ManualResetEventSlim();

        public event EventHandler<OzEventArgs<CameraDevice>> OnCameraOpened;
        public event EventHandler<OzEventArgs<CameraState>> OnStateChanged;

        public override void OnOpened(CameraDevice camera)
        {
            OnCameraOpened.Raise(this, new OzEventArgs<CameraDevice>(camera));
            CameraAvailable.Set();
        }

        /// <summary>
        /// The camera is closed, as Android asks.
        /// </summary>
        public override void OnDisconnected(CameraDevice camera)
        {
            camera.Close();
            OnStateChanged.Raise(this, new OzEventArgs<CameraState>(CameraState.Disconnected));
            CameraAvailable.Set();
        }

        public override void OnError(CameraDevice camera, CameraError error)
        {
            camera.Close();
            OnStateChanged.Raise(this, new OzEventArgs<CameraState>(CameraState.Error));
            CameraAvailable.Set();
        }
    }
}
