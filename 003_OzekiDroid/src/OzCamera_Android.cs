/*
 * Camera object built over a Camera2 capture device and a video sender. It turns each captured
 * frame into RGB32 VideoData pushed through the sender and mirrors device state changes as its own
 * State. Start and Stop delegate to the device, Connect and Disconnect call Start and Stop, and
 * Dispose unhooks the device events before disposing it. After disposal the device is null, so
 * getters return defaults and Start or Stop report the Error state.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;

namespace Ozeki.Droid
{
    public class OzCamera_Android : Ozeki.OzBaseWebCamera, Ozeki.Camera.ICamera
    {
        private OzAndroidVideoCaptureDevice _captureDevice = null;
        private OzAndroidCameraVideoSender _videoSender = null;

        public OzCamera_Android(OzBaseVideoDeviceInfo deviceInfo, OzResolution res, int framerate)
        {
            _videoSender = new OzAndroidCameraVideoSender();
            _captureDevice = new OzAndroidVideoCaptureDevice_Api2(deviceInfo, res, framerate);
            _captureDevice.ImageCaptured += _captureDevice_ImageCaptured;
            _captureDevice.OnStateChanged += _captureDevice_OnStateChanged;
        }

        private void _captureDevice_OnStateChanged(object sender, OzEventArgs<Camera.CameraState> e)
        {
            CallOnStateChanged(e.Item);
        }

        /// <summary>
        /// Runs for each frame the device raises; the bytes are labelled RGB32 with ARGB pixel
        /// format at the frame's own resolution.
        /// </summary>
        private void _captureDevice_ImageCaptured(object sender, OzAndroidVideoData e)
        {
            if (_videoSender == null)
                return;

            byte[] data = e.Data;
            OzResolution resolution = e.Resolution;
            // The long timestamp is cast to uint, which in the default unchecked context keeps its
            // low 32 bits, so 4294967296 + 5 becomes 5.
            uint timestamp = (uint)e.Timestamp;
            var im = new Media.VideoData(new Media.VideoFormat(Media.VideoType.RGB32, resolution, OzPixelFormat.Argb32), data, timestamp);
            _videoSender.OnVideoReceivedFromCamera(im);
        }

        public override List<OzBaseVideoCapability> CapabilityList
        {
            get { return _captureDevice == null ? new List<OzBaseVideoCapability>() : _captureDevice.DeviceInfo.Capabilities; }
        }

        public override int DeviceID
        {
            get { return _captureDevice == null ? 0 : _captureDevice.DeviceInfo.DeviceID; }
        }

        
        /// <summary>
        /// Returns 640x480 when there is no device or no frame size; a null value, or any set after
        /// disposal, is ignored.
        /// </summary>
        public OzResolution Resolution
        {
            get
            {
                if (_captureDevice == null) return new OzResolution(640, 480);
                return _captureDevice.FrameSize == null ? new OzResolution(640, 480) : _captureDevice.FrameSize;
            }
            set
            {
                if (_captureDevice == null) return;
                if (value == null) return;
                _captureDevice.FrameSize = value;
            }
        }

        /// <summary>
        /// Changed only through CallOnStateChanged; StateCode exposes it as its integer value.
        /// </summary>
        public Ozeki.Camera.CameraState State { get; private set; }
        public override int StateCode { get { return (int)State; } }
        public override string Host { get { return String.Empty; } }

        public Media.IAudioSender AudioChannel => null;

        public Media.IVideoSender VideoChannel => _videoSender;

        public override void Connect()
        {
            Start();
        }

        public override void Disconnect()
        {
            Stop();
        }

        public override void Start()
        {
            if (_captureDevice != null)
            {
                // Initialize is reported before the device starts, so listeners see it ahead of
                // any state the device raises.
                CallOnStateChanged(Camera.CameraState.Initialize);
                _captureDevice.Start();
            }
            else
            {
                CallOnStateChanged(Ozeki.Camera.CameraState.Error);
            }
        }

        public override void Stop()
        {
            if (_captureDevice != null)
            {
                _captureDevice.Stop();
            }
            else
            {
                CallOnStateChanged(Ozeki.Camera.CameraState.Error);
            }
        }

        public override string ToString()
        {
            return "Android  camera";
        }

        public event EventHandler<Ozeki.Camera.CameraStateEventArgs> CameraStateChanged;

        /// <summary>
        /// State is updated first, so handlers of CameraStateChanged and the base notification read
        /// the new value.
        /// </summary>
        private void CallOnStateChanged(Ozeki.Camera.CameraState state)
        {
            State = state;

            CameraStateChanged.Raise(this, new Ozeki.Camera.CameraStateEventArgs(state));

            CallOnStateChanged();
        }
        public override void Dispose()
        {
            if (_captureDevice != null)
            {
                _captureDevice.ImageCaptured -= _captureDevice_ImageCaptured;
                _captureDevice.OnStateChanged -= _captureDevice_OnStateChanged;
                _captureDevice.Dispose();
                _captureDevice = null;
            }

            // The base disposal notification is raised even when the device was already gone.
            CallOnDisposed();
        }
    }
}
