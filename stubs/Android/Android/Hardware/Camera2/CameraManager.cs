// Stand-in for the Android API: Android.Hardware.Camera2.CameraManager, the phone's cameras and torch.
using System;

namespace Android.Hardware.Camera2
{
    /// <summary>
    /// The phone has one back camera ("0") with a flash unless the device says otherwise; the torch
    /// state is printed when it changes.
    /// </summary>
    public sealed class CameraManager : Java.Lang.Object
    {
        public static bool CameraPresent { get; set; } = true;
        public static bool FlashPresent { get; set; } = true;

        static bool _torchOn;

        public string[] GetCameraIdList()
        {
            return CameraPresent ? new[] { "0" } : new string[0];
        }

        public CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            if (!CameraPresent || cameraId != "0")
                throw new ArgumentException("No camera with id " + cameraId);
            return new CameraCharacteristics(FlashPresent);
        }

        /// <summary>
        /// The callback hears OnOpened (or OnError when the camera is open already) on the handler's
        /// looper; an unknown camera id throws.
        /// </summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Android.OS.Handler handler)
        {
            if (!CameraPresent || cameraId != "0")
                throw new ArgumentException("No camera with id " + cameraId);
            CameraDevice.Open(cameraId, callback, handler);
        }

        /// <summary>
        /// As on a phone, a null or unknown camera id, or a camera without a flash, throws.
        /// </summary>
        public void SetTorchMode(string cameraId, bool enabled)
        {
            if (cameraId == null)
                throw new ArgumentNullException(nameof(cameraId));
            if (!CameraPresent || cameraId != "0" || !FlashPresent)
                throw new ArgumentException("No flash unit on camera " + cameraId);
            SetTorch(enabled);
        }

        internal static void SetTorch(bool enabled)
        {
            if (_torchOn == enabled)
                return;
            _torchOn = enabled;
            Console.WriteLine("Torch: " + (enabled ? "on" : "off"));
        }
    }
}
