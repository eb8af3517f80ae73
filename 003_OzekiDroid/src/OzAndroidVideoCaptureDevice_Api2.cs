/*
 * Wraps an Android Camera2 camera as a video capture device. CreateCamera gets the camera service
 * and starts a background handler thread that receives the camera callbacks. It creates an image
 * reader that feeds the image listener, then blocks until the state listener reports the open
 * camera and the session handler reports the configured capture session. StartDevice issues a
 * repeating preview request into the reader's surface, and frames and state changes are forwarded
 * through the base class. StopDevice null-checks the session, camera and listener and swallows
 * errors while releasing the thread and reader, so it is also used to clean up a failed open.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Runtime;
using Android.Hardware.Camera2;

namespace Ozeki.Droid
{
    class OzAndroidVideoCaptureDevice_Api2 : OzAndroidVideoCaptureDevice
    {
        static OzLogSource LogSource = OzLogSource.Create("AndroidVideoCaptureDevice");

        private CameraManager _manager;
        private OzAndroidImageListener _listener;
        private OzAndroidCameraStateListener _stateListener;
        private OzAndroidCaptureSessionHandler _sessionHandler;
        private CameraCaptureSession _session;
        private CameraDevice _innerCamera;
        private Android.Media.ImageReader _imageReader;

        private Android.OS.HandlerThread _backgroundThread;
        private Android.OS.Handler _backgroundHandler;

        private CaptureRequest.Builder _requestBuilder;

        public OzAndroidVideoCaptureDevice_Api2(OzBaseVideoDeviceInfo deviceInfo, OzResolution frameSize, int desiredFrameRate) : base(deviceInfo, frameSize, desiredFrameRate)
        {
        }

        private void _listener_OnImageCaptured(object sender, OzAndroidVideoData e)
        {
            CallOnImageCaptured(e);
        }
        
        private void _stateListener_OnStateChanged(object sender, OzEventArgs<Ozeki.Camera.CameraState> e)
        {
            CallOnStateChanged(e.Item);
        }

        private void _stateListener_OnCameraOpened(object sender, OzEventArgs<CameraDevice> e)
        {
            // Keeps the opened device; if it is still null after CreateCamera's wait, that is
            // treated as a disconnect.
            _innerCamera = e.Item;
        }

        protected override void CreateCamera()
        {
            _manager = OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.CameraService) as CameraManager;

            _backgroundThread = new Android.OS.HandlerThread("CameraBackground");
            _backgroundThread.Start();

            _backgroundHandler = new Android.OS.Handler(_backgroundThread.Looper);

            _listener = new OzAndroidImageListener(_backgroundHandler, FrameSize.Width, FrameSize.Height);
            _listener.OnImageCaptured += _listener_OnImageCaptured;
            _stateListener = new OzAndroidCameraStateListener();
            _stateListener.OnCameraOpened += _stateListener_OnCameraOpened;
            _stateListener.OnStateChanged += _stateListener_OnStateChanged;

            _sessionHandler = new OzAndroidCaptureSessionHandler();

            try
            {
                var characteristics = _manager.GetCameraCharacteristics(DeviceInfo.MonikerString);
                // Sensor orientation in degrees; if reading it fails, the error is only logged and
                // the listener keeps its own default rotation.
                var cameraRotation = (int)characteristics.Get(CameraCharacteristics.SensorOrientation);
                _listener.CameraRotation = cameraRotation;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
            }

            // The reader holds at most two images at once, so frames the listener does not close
            // stop new ones from being acquired.
            _imageReader = Android.Media.ImageReader.NewInstance(FrameSize.Width, FrameSize.Height, Android.Graphics.ImageFormatType.Yuv420888, 2);
            _imageReader.SetOnImageAvailableListener(_listener, _backgroundHandler);

            try
            {
                lock(_lockObj) {
                  // Resetting before OpenCamera makes sure the wait below returns only for this
                  // open's callback; the callback arrives on the background thread, so blocking
                  // here does not stall it.
                  _stateListener.CameraAvailable.Reset();
                  _manager.OpenCamera(DeviceInfo.MonikerString, _stateListener, _backgroundHandler);
                  _stateListener.CameraAvailable.Wait();
                }

                
                if(_innerCamera == null) {
                  throw new CameraAccessException(CameraAccessErrorType.Disconnected);
                }

                _requestBuilder = _innerCamera.CreateCaptureRequest(CameraTemplate.Preview);
                // The request targets the reader's surface, so the session below must be created
                // with that same surface.
                _requestBuilder.AddTarget(_imageReader.Surface);

                _innerCamera.CreateCaptureSession(new List<Android.Views.Surface>() { _imageReader.Surface }, _sessionHandler, _backgroundHandler);
                // Blocks until the session handler signals; a null session afterwards is handled
                // like a disconnected camera.
                _sessionHandler.SessionConfigureFinished.Wait();
                _session = _sessionHandler.Session;

                if(_session == null) {
                  throw new CameraAccessException(CameraAccessErrorType.Disconnected);
                }

                Initialized = true;
            }
            catch (CameraAccessException caex)
            {
                OzLoggerAdvanced.LogException(LogSource, caex, "Error while opening camera device");
                // Releases whatever was created before the failure; Initialized stays false.
                // Exceptions of other types are not caught here.
                StopDevice();
            }
        }

        protected override void StartDevice()
        {
            _listener.Start();

            CaptureRequest request = _requestBuilder.Build();
            // No capture callback is passed, because frames come through the image reader's
            // listener instead.
            _session.SetRepeatingRequest(request, null, _backgroundHandler);
        }

        protected override void StopDevice()
        {
            if (_session != null)
            {
                // Pending and repeating captures are stopped before the session is closed.
                _session.AbortCaptures();
                _session.StopRepeating();
                _session.Close();
                _session = null;
            }

            if (_innerCamera != null)
            {
                _innerCamera.Close();
                _innerCamera.Dispose();
                _innerCamera = null;
            }

            try
            {
                // QuitSafely lets queued callbacks finish, and Join waits for the thread to end
                // before the handler and reader are disposed, so no callback touches a disposed
                // reader.
                _backgroundThread.QuitSafely();
                _backgroundThread.Join();
                _backgroundThread.Dispose();
                _backgroundHandler.Dispose();
                _imageReader.Dispose();
                _backgroundThread = null;
                _backgroundHandler = null;
                _imageReader = null;
            }
            catch { }

            if (_listener != null)
            {
                _listener.Stop();
                _listener.Dispose();
                _listener = null;
            }

            // Cleared last, after every resource has been released.
            Capturing = false;
        }
    }
}
