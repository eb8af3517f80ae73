// Stand-in for the Android API: Android.Hardware.Camera, the camera API before Camera2 (its flash as a torch).
using System;
using Android.Hardware.Camera2;

namespace Android.Hardware
{
    /// <summary>
    /// The back camera; with flash mode "torch" the flash is lit while the preview runs.
    /// </summary>
    public sealed class Camera : Java.Lang.Object
    {
        public sealed class Parameters : Java.Lang.Object
        {
            public string FlashMode { get; set; } = "off";
        }

        Parameters _parameters = new Parameters();
        bool _preview;

        Camera()
        {
        }

        /// <summary>
        /// The back camera; throws when the phone has none.
        /// </summary>
        public static Camera Open()
        {
            if (!CameraManager.CameraPresent)
                throw new Exception("Fail to connect to camera service");
            return new Camera();
        }

        public Parameters GetParameters()
        {
            return new Parameters { FlashMode = _parameters.FlashMode };
        }

        public void SetParameters(Parameters parameters)
        {
            _parameters = new Parameters { FlashMode = parameters.FlashMode };
            Update();
        }

        public void StartPreview()
        {
            _preview = true;
            Update();
        }

        public void StopPreview()
        {
            _preview = false;
            Update();
        }

        public void Release()
        {
            _preview = false;
            Update();
        }

        void Update()
        {
            if (CameraManager.FlashPresent)
                CameraManager.SetTorch(_preview && _parameters.FlashMode == "torch");
        }
    }
}
