/*
 * Switches the device's camera flash on and off as a torch, driven by chat commands. Connecting
 * picks one of two paths by Android API level: below 23 it opens the legacy Camera, otherwise it
 * gets the Camera2 CameraManager and looks for a camera with a flash. LightOn and LightOff go
 * through whichever path was chosen and record the state in cameraFlashLightOn. In turns "on",
 * "off" or a positive number into a timed mode on one shared timer, detaching the previous mode's
 * handler before attaching the new one.
 */
using System.Runtime.Serialization;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Hardware;
using Ozeki;
using System.Timers;

namespace Ozeki.Droid
{
    [DataContract(Name = "OzC_Flashlight", Namespace = "Ozeki.Android")]
    [OzA_NiceTypeName("Flashlight")]
    [OzA_Icon("Flashlight_TypeIcon.svg", Mini16x16 = "Flashlight.svg")]
    [OzA_FormHeader(DescriptionLabel = "Use your Android flashlight.")]
    [OzA_Description("Use your Android flashlight.", Description100 = "Android charging listener forwards charging state and battery level data to OZEKI.")]
    public class OzC_Flashlight : OzC_Chat,IOzTestFormProvider
    {

        /// <summary>
        /// One timer serves both modes. The attached handler decides whether it fires once to
        /// switch the light off or keeps toggling it.
        /// </summary>
        private Timer Tick;
        private Android.Hardware.Camera _camera;

        private Android.Hardware.Camera2.CameraManager _manager;
        private string _cameraid;
        /// <summary>
        /// True below API level 23. It selects the legacy Camera path in connect, on and off;
        /// otherwise Camera2 torch mode is used.
        /// </summary>
        private bool IsVersionSDK;

        /// <summary>
        /// Holds the last state that was set. Flashing reads it to alternate.
        /// </summary>
        private bool cameraFlashLightOn;

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }
        public OzC_Flashlight()
            : base()
        {
            Init();
        }

        private void Init()
        {
            Tick = new Timer();
            IsVersionSDK = ((int)Android.OS.Build.VERSION.SdkInt < 23);
        }

        /// <summary>
        /// Re-runs Init so the timer and flag exist for loaded as well as new instances. It then
        /// calls the PerformInitLoadedOrCreated3 hook, because this override is sealed.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            Init();
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {

        }

        /// <summary>
        /// Detaches both handlers so only the next mode's handler runs. Removing a handler that is
        /// not attached has no effect.
        /// </summary>
        private void TimerUnSubscribe()
        {
            Tick.Elapsed -= On_Elapsed;
            Tick.Elapsed -= Flashing;
            Tick.Stop();
        }

        /// <summary>
        /// One-shot auto-off: it detaches itself and stops the timer so it does not repeat.
        /// </summary>
        private void On_Elapsed(object sender, ElapsedEventArgs e)
        {
            LightOff();
            Tick.Elapsed -= On_Elapsed;
            Tick.Stop();
        }

        /// <summary>
        /// Each tick flips the state, so a 2-second interval gives 2 s on, then 2 s off.
        /// </summary>
        private void Flashing(object sender, ElapsedEventArgs e)
        {
            if (cameraFlashLightOn) { LightOff(); } else { LightOn(); }
        }

        public void LightOff()
        {
            // When not connected, or when no camera with a flash was found, this returns without
            // changing the recorded state.
            if (IsVersionSDK)
            {
                if (_camera == null) { return; }
                Android.Hardware.Camera.Parameters parameters = _camera.GetParameters();
                parameters.FlashMode = "off";
                _camera.SetParameters(parameters);
                _camera.StopPreview();
                cameraFlashLightOn = false;
            }
            else
            {
                if (_manager == null || _cameraid == null) { return; }
                _manager.SetTorchMode(_cameraid, false);
                cameraFlashLightOn = false;
            }
        }

        public void LightOn()
        {
            if (IsVersionSDK)
            {
                if (_camera == null) { return; }
                Android.Hardware.Camera.Parameters parameters = _camera.GetParameters();
                parameters.FlashMode = "torch";
                _camera.SetParameters(parameters);
                // On the legacy API the torch mode is applied with the preview running.
                _camera.StartPreview();
                cameraFlashLightOn = true;
            }
            else
            {
                if (_manager == null || _cameraid == null) { return; }
                _manager.SetTorchMode(_cameraid, true);
                cameraFlashLightOn = true;
            }
        }

        public override string GetHelpMsg()
        {
            return
            base.GetHelpMsg() +
            "<B>on</B> - Flashlight on<BR>\r\n" +
            "<B>off</B> - Flashlight off<BR>\r\n" +
            "<B>number</B> - Flashing every second of number<BR>";
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_Flashlight();
        }
        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Online; }
        }
        /// <summary>
        /// Switches the light off while the handles still exist, then releases them. The null
        /// checks let this run after a partial connect from the catch block below.
        /// </summary>
        protected override void PerformDisconnect()
        {

            LightOff();
            if (_camera != null)
            {
                _camera.Release();
                _camera.Dispose();
                _camera = null;
            }
            if (_manager != null)
            {
                _manager.Dispose();
                _manager = null;
            }

            _cameraid = null;

            CallOnDisconnected();
        }
        protected override void PerformConnect()
        {
            try
            {
                if (IsVersionSDK)
                {
                    _camera = Android.Hardware.Camera.Open();
                }
                else
                {
                    _manager =
                        (Android.Hardware.Camera2.CameraManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Context.CameraService);
                    Android.Hardware.Camera2.CameraCharacteristics characteristics;
                    // Takes the first camera that reports a flash. If none does, _cameraid stays
                    // null, the connection still reports connected, and on/off do nothing.
                    foreach (string cameraId in _manager.GetCameraIdList())
                    {
                        characteristics = _manager.GetCameraCharacteristics(cameraId);
                        if ((bool)characteristics.Get(Android.Hardware.Camera2.CameraCharacteristics.FlashInfoAvailable))
                        {
                            _cameraid = cameraId;
                            break;
                        }
                    }

                }
                CallOnConnected();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured while connecting Flashlight");
                PerformDisconnect();
            }
        }

        /// <summary>
        /// Same order as disconnect: light off, then release the handles. It also stops and
        /// disposes the timer before the base cleanup.
        /// </summary>
        protected override void SafeDispose()
        {
            LightOff();
            if (_manager != null) { _manager.Dispose(); _manager = null; }
            if (_camera != null) { _camera.Release(); _camera.Dispose(); _camera = null; }
            if (Tick != null) { TimerUnSubscribe(); Tick.Dispose(); Tick = null; }
            base.SafeDispose();
        }

        public override OzProcResult In(OzMessageDeliveryTask messageDeliveryTask)
        {
            OzMessage message = messageDeliveryTask.Message;

            // System messages are rejected without reaching base.In.
            if (message.IsSystemMessage())
            {
                return OzProcResult.Rejected_Procd;
            }
            // Lowercased so "ON" and "Off" match.
            string text = message.Text.ToLower();

            switch (text)
            {
                case "on":
                    TimerUnSubscribe();
                    Tick.Elapsed += On_Elapsed;
                    // 300000 ms, so "on" switches itself off after five minutes unless another
                    // command arrives first.
                    Tick.Interval = 300000.0;
                    Tick.Start();
                    LightOn();
                    break;
                case "off":
                    TimerUnSubscribe();
                    LightOff();
                    break;
                default:
                    double result;
                    // The number is seconds per phase, so "0.5" gives a 500 ms interval. Zero,
                    // negative and non-numeric text fall through with no change. Parsing follows
                    // the current culture.
                    if (double.TryParse(text, out result) && !(result <= 0.0))
                    {
                        TimerUnSubscribe();
                        Tick.Elapsed += Flashing;
                        Tick.Interval = result * 1000;
                        Tick.Start();
                        LightOn();
                    }
                    break;
            }

            // Every non-system message, including handled commands, is passed to base.In, and its
            // result is returned.
            return base.In(messageDeliveryTask);
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_FlashLightTest(this);
        }
    }
}
