// Stand-in for the Android API: Android.Hardware.Camera2.CameraDevice, an open camera. One client at a
// time: opening a camera that is open already reports CameraInUse.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;

namespace Android.Hardware.Camera2
{
    public class CameraDevice : Java.Lang.Object
    {
        static readonly HashSet<string> _open = new HashSet<string>();

        readonly StateCallback _callback;
        readonly Handler _handler;
        readonly bool _owner;
        CameraCaptureSession _session;
        bool _closed;

        CameraDevice(string id, StateCallback callback, Handler handler, bool owner)
        {
            Id = id;
            _callback = callback;
            _handler = handler;
            _owner = owner;
        }

        public string Id { get; }

        /// <summary>
        /// Opens the camera and tells the callback on the handler's looper (the current thread's when
        /// null).
        /// </summary>
        internal static void Open(string id, StateCallback callback, Handler handler)
        {
            handler = handler ?? new Handler((Action<Message>)null);
            bool owner;
            lock (_open)
                owner = _open.Add(id);
            var device = new CameraDevice(id, callback, handler, owner);
            handler.Looper.Post(() =>
            {
                if (owner)
                    callback.OnOpened(device);
                else
                    callback.OnError(device, CameraError.CameraInUse);
            });
        }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType)
        {
            checkOpen();
            return new CaptureRequest.Builder();
        }

        /// <summary>
        /// Replaces the device's session; the callback hears OnConfigured on the handler's looper.
        /// </summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            checkOpen();
            _session?.Close();
            var session = new CameraCaptureSession(this);
            _session = session;
            (handler ?? _handler).Looper.Post(() => callback.OnConfigured(session));
        }

        /// <summary>
        /// Ends the session and frees the camera for other clients.
        /// </summary>
        public void Close()
        {
            if (_closed)
                return;
            _closed = true;
            _session?.Close();
            if (_owner)
            {
                lock (_open)
                    _open.Remove(Id);
            }
            _handler.Looper.Post(() => _callback.OnClosed(this));
        }

        void checkOpen()
        {
            if (_closed || !_owner)
                throw new CameraAccessException(CameraAccessErrorType.Disconnected);
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, CameraError error);

            public virtual void OnClosed(CameraDevice camera)
            {
            }
        }
    }
}
