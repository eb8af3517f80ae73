using System;
using System.Linq;
using System.Timers;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware;
using Android.Media;
using Android.Runtime;
using Ozeki.Camera;

namespace Ozeki.Droid
{
    /// <summary>
    /// Android Video Capture Device class library
    /// </summary>
    internal abstract class OzAndroidVideoCaptureDevice : IDisposable
    {
        private static OzLogSource LogSource = OzLogSource.Create("AndroidVideoCaptureDevice");

        #region Fields

        private int _desiredFrameRate;
        private bool _needReinit;
        private Timer _dataReceivedTimer;

        /// <summary>
        /// lock object for multi thread
        /// </summary>
        protected object _lockObj;

        #endregion

        #region Properties

        /// <summary>
        /// Information about the device
        /// </summary>
        public OzBaseVideoDeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// Frame size of the image that will be outputted
        /// </summary>
        private OzResolution _frameSize;
        /// <summary>
        /// Gets the FrameSize.
        /// </summary>
        public OzResolution FrameSize
        {
            get { return _frameSize; }
            set
            {
                // object.Equals accepts null on either side. Assigning an equal size does not
                // restart the device.
                if (!Equals(_frameSize, value))
                {
                    _frameSize = value;
                    // device should be reinited
                    _needReinit = true;
                    // restart device
                    Restart();
                }
            }
        }

        /// <summary>
        /// Frame rate that you are expecting from the device.
        /// 
        /// For more information about final frame set you can check the CameraFrameRate property
        /// </summary>
        public int DesiredFrameRate
        {
            get { return _desiredFrameRate; }
            set
            {
                // Assigning the same rate does nothing, so the device is not restarted needlessly.
                if (_desiredFrameRate != value)
                {
                    this._desiredFrameRate = value;
                    // device should be reinited
                    _needReinit = true;
                    // restart device
                    Restart();
                }
            }
        }

        /// <summary>
        /// Frame rate that is final in the VideoDevice
        /// </summary>
        public int CameraFrameRate { get; private set; }

        /// <summary>
        /// Indicates that something is capturing with device
        /// </summary>
        public bool Capturing { get; protected set; }

        /// <summary>
        /// Indicates that device is already initialized
        /// </summary>
        public bool Initialized { get; protected set; }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Create default device for the selected type
        /// </summary>
        public OzAndroidVideoCaptureDevice(OzBaseVideoDeviceInfo deviceInfo) : this(deviceInfo, null, 15)
        {
        }

        /// <summary>
        /// DeviceInfo and _lockObj stay null here, and the frame rate stays 0.
        /// </summary>
        protected OzAndroidVideoCaptureDevice()
        {
        }

        /// <summary>
        /// Creates the VideoCaptureDevice for the selected device
        /// </summary>
        /// <param name="deviceInfo">Selected Device</param>
        /// <param name="frameSize">
        /// Frame size that will be used as default
        /// </param>
        /// <param name="desiredFrameRate">
        /// Desired Frame rate that should be used
        /// </param>
        public OzAndroidVideoCaptureDevice(OzBaseVideoDeviceInfo deviceInfo, OzResolution frameSize, int desiredFrameRate)
        {
            DeviceInfo = deviceInfo;
            _needReinit = false;
            _desiredFrameRate = desiredFrameRate;
            _frameSize = frameSize;
            _lockObj = new object();
            Capturing = false;
        }
        #endregion

        #region State management

        /// <summary>
        /// Call the OnStateChanged event
        /// </summary>
        protected void CallOnStateChanged(CameraState state)
        {
            // The delegate is copied first so that a subscriber leaving between the null check and
            // the call cannot cause a null invocation.
            EventHandler<OzEventArgs<CameraState>> handler = OnStateChanged;
            if (handler != null) handler(this, new OzEventArgs<CameraState>(state));
        }
        #endregion

        #region ImageCaptured event management

        /// <summary>
        /// ImageCaptured event delegate
        /// </summary>
        public event EventHandler<OzAndroidVideoData> ImageCaptured;

        /// <summary>
        /// Stopped event occurs in the VideoCaptureDevice when the device has stopped
        /// </summary>
        public event EventHandler<EventArgs> Stopped;

        /// <summary>
        /// OnStateChanged event occurs in the VideoCaptureDevice when the state of the device changes
        /// </summary>
        public event EventHandler<OzEventArgs<CameraState>> OnStateChanged;

        /// <summary>
        /// Unpluged event occurs in the VideoCaptureDevice when the device has been unplugged
        /// </summary>
        public event EventHandler<EventArgs> Unpluged;
        #endregion

        #region Working methods

        /// <summary>
        /// Starts the capture device
        /// </summary>
        /// <remarks>
        /// OnStateChanged event will be triggered when the device has been started successfully
        /// 
        /// For more information see the documentation of Ozeki.Camera.VideoDevice.OnStateChanged event
        /// </remarks>
        public void Start()
        {
            // A second Start while capturing returns at once, with no event and no
            // reinitialization.
            if (Capturing) return;
            // This throws before the camera is touched. A device built with the parameterless
            // constructor has a null DeviceInfo, so it always lands here until DeviceInfo is
            // assigned.
            if (DeviceInfo == null || String.IsNullOrEmpty(DeviceInfo.MonikerString))
                throw new Exception("No capturing device selected.");
            // Exceptions from CreateCamera are logged and not rethrown. The caller sees the
            // failure only as the Unknown state.
            try
            { // initialize camera
                CreateCamera();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(LogSource, ex, "error");
            }
            // StartDevice depends on CreateCamera having set Initialized. An exception before that
            // point leaves it false.
            if (Initialized)
            {
                StartDevice();
                CallOnStateChanged(CameraState.Connected);
            }
            else
            {
                CallOnStateChanged(CameraState.Unknown);
            }
            // This is set whether or not initialization succeeded, so a later Stop still calls
            // StopDevice and raises Disconnected after an Unknown start.
            Capturing = true;


        }

        private void Restart()
        {
            // Capturing is read before Stop because Stop clears it. A device that was stopped is
            // not started, so changing a setting while stopped only stores the value.
            bool cap = Capturing;
            Stop();
            if (cap) Start();
        }

        /// <summary>
        /// Stops the capture device
        /// </summary>
        public void Stop()
        {
            // Stop returns at once when nothing is capturing. This makes repeated Stop and Dispose
            // calls no-ops after the first.
            if (!Capturing) return;
            StopDevice();
            Shutdown();
            // This is cleared before Disconnected is raised, so handlers already see Capturing as
            // false.
            Capturing = false;
            CallOnStateChanged(CameraState.Disconnected);
        }

        /// <summary>
        /// Release the camera for other applications
        /// </summary>
        private void Shutdown()
        {
            // device was initialized, should be reinit on next startup
            Initialized = false;
        }

        protected void CallOnImageCaptured(OzAndroidVideoData data)
        {
            // The local copy guards against the last subscriber unsubscribing on another thread.
            EventHandler<OzAndroidVideoData> handler = ImageCaptured;
            if (handler != null)
                handler(this, data);
        }


        private void OnStopped()
        {
            EventHandler<EventArgs> handler = Stopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer calls this too.
            Stop();
        }

        /// <summary>
        /// Implementations must set Initialized to true on success, because Start checks that flag
        /// rather than a return value.
        /// </summary>
        protected abstract void CreateCamera();

        protected abstract void StartDevice();
        protected abstract void StopDevice();

        #endregion

        /// <summary>
        /// Changing the device will stop the current device if it was already started and when you restart the device it will start with the new device
        /// </summary>
        /// <param name="deviceID">Device you want to start</param>
        public void ChangeDevice(int deviceID)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~OzAndroidVideoCaptureDevice()
        {
            Dispose(false);
        }
    }
}
