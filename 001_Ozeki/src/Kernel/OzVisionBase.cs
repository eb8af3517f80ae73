using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Media;

namespace Ozeki.Vision
{
    /// <summary>
    /// A vision filter's connection: while connected it watches the pictures of its cameras (those of
    /// its settings' device, or all camera connections when it names none) and reports each detection
    /// as a message, with a beep. A platform's filter sets up the frame capture, the detectors and the
    /// beep.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzVisionBase")]
    public class OzVisionBase : OzC_Chat
    {
        int _delayBetweenSensing = 10;
        MediaConnector _connector;

        public virtual OzVideoDeviceSettings Settings { get; set; }

        /// <summary>
        /// Seconds a detector waits after reporting before it reports again.
        /// </summary>
        [DataMember]
        public int DelayBetweenSensing
        {
            get { return _delayBetweenSensing; }
            set
            {
                _delayBetweenSensing = value;
                SetSensingDelay(value);
            }
        }

        /// <summary>
        /// The vision filters' folder in the data folder.
        /// </summary>
        protected string FilterDir
        {
            get { return Path.Combine(OzFileManager.DataDir, "Vision"); }
        }

        /// <summary>
        /// The folder of this kind of filter (set by DoInit).
        /// </summary>
        protected string FilterSpecificDir { get; set; }

        /// <summary>
        /// Takes the frames to examine from the cameras' video (set by InitFrameCapture).
        /// </summary>
        protected FrameCaptureBase FrameCapture { get; set; }

        protected MediaConnector Connector
        {
            get { return _connector ?? (_connector = new MediaConnector()); }
        }

        protected IEnumerable<OzC_Camera> CameraList
        {
            get
            {
                var device = Settings?.DeviceID;
                return OzConnectionManager.Instance.GetItems().OfType<OzC_Camera>()
                    .Where(c => string.IsNullOrEmpty(device) || c.Settings?.DeviceID == device).ToList();
            }
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            DoInit();
            InitFrameCapture();
        }

        /// <summary>
        /// Filters the cameras connected now, and each camera when it connects later.
        /// </summary>
        protected override void PerformConnect()
        {
            foreach (var camera in CameraList)
            {
                camera.OnConnected += camera_OnConnected;
                if (camera.ConnectionState == OzConnectionState.CONNECTED)
                    StartFiltering(camera);
            }
            CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            foreach (var camera in CameraList)
            {
                camera.OnConnected -= camera_OnConnected;
                StopFiltering(camera);
            }
        }

        void camera_OnConnected(object sender, OzConnEventArgs e)
        {
            StartFiltering((OzC_Camera)sender);
        }

        void camera_OnDisconnected(object sender, OzConnEventArgs e)
        {
            StopFiltering((OzC_Camera)sender);
        }

        /// <summary>
        /// A filtered camera's filtering stops when it disconnects.
        /// </summary>
        protected void WireUpCameraEvent(OzC_Camera camera)
        {
            camera.OnDisconnected += camera_OnDisconnected;
        }

        protected void WireDownCameraEvent(OzC_Camera camera)
        {
            camera.OnDisconnected -= camera_OnDisconnected;
        }

        /// <summary>
        /// Reports a detection on the camera (null when not known): a message to the engine, and a
        /// beep.
        /// </summary>
        protected void ProcessDetected(IOzVision camera, EventArgs e, string description)
        {
            Out_ToEngine(camera == null ? description : camera.Name + ": " + description);
            PlayBeep();
        }

        protected virtual void DoInit()
        {
        }

        protected virtual void InitFrameCapture()
        {
        }

        /// <summary>
        /// False when there is no beep.
        /// </summary>
        protected virtual bool InitBeepPlayer()
        {
            return false;
        }

        protected virtual void PlayBeep()
        {
        }

        protected virtual void StartFiltering(OzC_Camera camera)
        {
        }

        protected virtual void StopFiltering(OzC_Camera camera)
        {
        }

        /// <summary>
        /// Hands a new DelayBetweenSensing to the running detectors.
        /// </summary>
        protected virtual void SetSensingDelay(int sensingDelay)
        {
        }

        protected override void SafeDispose()
        {
            FrameCapture?.Dispose();
            _connector?.Dispose();
            base.SafeDispose();
        }
    }
}
