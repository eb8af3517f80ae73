using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Camera;
using Ozeki.Media;
using Ozeki.Vision;

namespace Ozeki
{
    /// <summary>
    /// A camera's connection: connecting opens the camera that its settings name (through the
    /// platform's camera factory) and streams its pictures through VideoChannel until it disconnects.
    /// The "snapshot" command saves the current picture.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC_Camera")]
    public class OzC_Camera : OzC_Chat, IOzVision
    {
        ICamera _camera;

        [DataMember]
        public OzVideoDeviceSettings Settings { get; set; }

        /// <summary>
        /// The pictures of the camera; null before the first connect.
        /// </summary>
        public IVideoSender VideoChannel
        {
            get { return _camera?.VideoChannel; }
        }

        /// <summary>
        /// Starts the camera (made at the first connect) and waits until it streams; a camera that does
        /// not start is stopped again and the connect fails with its state.
        /// </summary>
        protected override void PerformConnect()
        {
            if (_camera == null)
                _camera = createCamera();
            _camera.Start();
            var state = _camera.State;
            if (state != CameraState.Connected)
            {
                _camera.Stop();
                throw new Exception("the camera did not start (" + state + ")");
            }
        }

        /// <summary>
        /// The camera of the settings' device, with their size and frame rate or else the device's
        /// first capability.
        /// </summary>
        ICamera createCamera()
        {
            var factory = OzWebCameraFactory.Instance;
            if (factory == null)
                throw new Exception("no camera factory on this platform");
            var settings = Settings ?? new OzVideoDeviceSettings();
            var device = factory.GetDevices().FirstOrDefault(d => d.MonikerString == settings.DeviceID);
            if (device == null)
                throw new Exception("no camera " + settings.DeviceID);

            var capability = device.Capabilities.FirstOrDefault();
            var resolution = settings.Width > 0 && settings.Height > 0 ? new OzResolution(settings.Width, settings.Height)
                : capability?.Resolution ?? new OzResolution(640, 480);
            var frameRate = settings.FrameRate > 0 ? settings.FrameRate : capability?.MaxFrameRate ?? 0;
            string error;
            var camera = factory.CreateCamera(device, resolution, frameRate, out error);
            if (camera == null)
                throw new Exception(error);
            camera.CameraStateChanged += camera_CameraStateChanged;
            return camera;
        }

        void camera_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            if (e.State == CameraState.Connected)
                CallOnConnected();
            else if (e.State == CameraState.Disconnected || e.State == CameraState.Error)
                CallOnDisconnected();
        }

        protected override void PerformDisconnect()
        {
            _camera?.Stop();
        }

        protected override void SafeDispose()
        {
            _camera?.Dispose();
            _camera = null;
            base.SafeDispose();
        }

        public override string GetHelpMsg()
        {
            return base.GetHelpMsg() + "<B>snapshot</B> - saves the current picture<BR>\r\n";
        }

        /// <summary>
        /// "snapshot" is answered with the file of the saved picture (or why there is none).
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            var result = base.In(task);
            if (task.Message.Text != null && task.Message.Text.Trim().ToLowerInvariant() == "snapshot")
                Out_ToEngine(task, ConnectionState == OzConnectionState.CONNECTED ? TakeSnapshot() : "No snapshot: the camera is not connected");
            return result;
        }

        /// <summary>
        /// Saves the current picture; the answer to the snapshot command.
        /// </summary>
        protected virtual string TakeSnapshot()
        {
            return "No snapshot: this camera does not take them";
        }
    }
}
