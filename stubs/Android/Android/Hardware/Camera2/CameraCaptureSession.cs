// Stand-in for the Android API: Android.Hardware.Camera2.CameraCaptureSession. A repeating request
// draws the camera's picture (Android.Runtime.CameraPicture) into the request's surfaces, FrameRate
// times a second.
using System;
using System.Diagnostics;
using System.Threading;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Hardware.Camera2
{
    public class CameraCaptureSession : Java.Lang.Object
    {
        readonly object _sync = new object();
        Timer _repeating;
        int _sequence;

        internal CameraCaptureSession(CameraDevice device)
        {
            Device = device;
        }

        public CameraDevice Device { get; }

        /// <summary>
        /// Replaces the repeating request; gives its sequence id.
        /// </summary>
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            lock (_sync)
            {
                _repeating?.Dispose();
                _repeating = new Timer(_ => capture(request), null, 0, 1000 / CameraPicture.FrameRate);
                return ++_sequence;
            }
        }

        void capture(CaptureRequest request)
        {
            try
            {
                long timestamp = (long)(Stopwatch.GetTimestamp() * (1e9 / Stopwatch.Frequency));
                foreach (var surface in request.Targets)
                    surface.Reader.Deliver(CameraPicture.Nv21(Device.Id, surface.Reader.Width, surface.Reader.Height), timestamp);
            }
            catch (Exception e)
            {
                Log.Error("Camera", "Capture failed: " + e.Message);
            }
        }

        public void StopRepeating()
        {
            lock (_sync)
            {
                _repeating?.Dispose();
                _repeating = null;
            }
        }

        /// <summary>
        /// Drops the captures under way and the repeating request.
        /// </summary>
        public void AbortCaptures()
        {
            StopRepeating();
        }

        public void Close()
        {
            StopRepeating();
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
        }
    }
}
