/*
 * Feeds Android camera video into face detection, with one detector per camera, all fed from the
 * shared frame capture, and routes each detection back to the vision base. The base class
 * OzVision_Android creates that frame capture and a lazily created beep player. The face subclass
 * keeps a camera-to-detector map, built in DoInit, that starting, stopping, delay changes and the
 * detection handler all use. DoInit must therefore run before any filtering starts.
 */
using System.Collections.Concurrent;
using Ozeki.Media;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Ozeki.Vision;
using System;
using Ozeki.Common;
using Ozeki.Platform.Ext.Android;
using System.Runtime.Serialization;
using Android.OS;
using Android.Content;

namespace Ozeki.Droid
{
    [DataContract(Name = "OzVision_Android_Face", Namespace = "Ozeki.Android")]
    public class OzVision_Android_Face : OzVision_Android
    {
        /// <summary>
        /// Keyed by camera; the detection handler scans this map in reverse, by detector, to find
        /// which camera fired.
        /// </summary>
        private ConcurrentDictionary<OzC_Camera, OzAndroidFaceDetector> _activeFilters;

        #region Ctor
        public OzVision_Android_Face() { }
        #endregion


        #region Override from OzVisionBase
        protected override void DoInit()
        {

            FilterSpecificDir = Path.Combine(FilterDir, "Face");
            _activeFilters = new ConcurrentDictionary<OzC_Camera, OzAndroidFaceDetector>();
            OzFileManager.CreateDirIfNe(FilterSpecificDir);
        }

        protected override void StartFiltering(OzC_Camera camera)
        {
            // Restarting an already filtered camera first tears down its old detector, so events
            // are not wired twice and TryAdd below does not hit a duplicate key.
            if (_activeFilters.ContainsKey(camera)) StopFiltering(camera);
            var detector = new OzAndroidFaceDetector(DelayBetweenSensing);
            _activeFilters.TryAdd(camera, detector);

            //bind up events
            WireUpCameraEvent(camera);
            detector.OnDetectionOccured += Detector_OnDetectionOccured;
            //bind streams
            Connector.Connect(camera.VideoChannel, FrameCapture);
            // The single capture is connected to every active detector, so frames fan out to all
            // of them.
            Connector.Connect(FrameCapture, detector.ProcesserHandler);
            FrameCapture.Start();
            detector.ProcesserHandler.Start();
        }

        protected override void StopFiltering(OzC_Camera camera)
        {
            if (camera == null || (!_activeFilters.ContainsKey(camera))) return;
            WireDownCameraEvent(camera);
            OzAndroidFaceDetector detector;
            if (!_activeFilters.TryRemove(camera, out detector)) return;
            detector.OnDetectionOccured -= Detector_OnDetectionOccured;
            // The capture is shared by all cameras, so it stops only after the last detector
            // leaves the map.
            if (_activeFilters.IsEmpty) FrameCapture.Stop();
            detector.ProcesserHandler.Stop();

            Connector.Disconnect(FrameCapture, detector.ProcesserHandler);
            Connector.Disconnect(camera.VideoChannel, FrameCapture);

            detector.Dispose();
        }

        private void Detector_OnDetectionOccured(object sender, OzAndroidFaceDetectionArgs e)
        {
            // Finds the camera whose detector raised the event; if no entry matches, the default
            // pair gives a null camera.
            var camera = _activeFilters.FirstOrDefault(t => t.Value.Equals(sender)).Key;
            var faceDetected = e.LargestObject;
            var str = "Face detected. " + faceDetected.ToString();
            ProcessDetected(camera as IOzVision, e, str);
        }

        protected override void SetSensingDelay(int sensingDelay)
        {
            // Before DoInit the map is null, so delay changes are ignored. Only running detectors
            // are updated here; new detectors take DelayBetweenSensing when they are constructed.
            if (_activeFilters == null || _activeFilters.Count == 0) return;
            foreach (var i in _activeFilters)
            {
                i.Value.Delay = sensingDelay;
            }
        }

        protected override void SafeDispose()
        {
            // StopFiltering returns early for cameras that are not in the map, so unfiltered
            // cameras are simply skipped.
            foreach (var i in CameraList)
            {
                StopFiltering(i);
            }
            base.SafeDispose();
        }
        #endregion
    }

    [DataContract(Name = "OzVision_Android", Namespace = "Ozeki.Android")]
    public class OzVision_Android : OzVisionBase
    {
        private OzSoundPlayerAndroid _beepPlayer;

        [OzA_Form("Device", Name = "OzVideoSettings", Type = typeof(OzGPC_USBCameraSettings), TabPage = "General", GroupBox = "Camera settings", Popup = "", Order = 10, InitParameters = new object[] { false })]
        [DataMember]
        public override OzVideoDeviceSettings Settings
        {
            get
            {
                return base.Settings;
            }
            set
            {
                base.Settings = value;
            }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        public bool EnableOverlay
        {
            get { return false; }
        }

        public OzRotateFlipType RotateFlip
        {
            get { return OzRotateFlipType.None; }
        }

        #region Ctor
        public OzVision_Android() { }
        #endregion

        #region Overrides
        protected override void InitFrameCapture()
        {
            FrameCapture = new OzAndroidFrameCapture();
            FrameCapture.SetInterval(2, 1);
        }

        protected override bool InitBeepPlayer()
        {
            try
            {
                _beepPlayer = new OzSoundPlayerAndroid();
                return true;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
                return false;
            }
        }

        protected override void PlayBeep()
        {
            try
            {
                // Creates the player on first use or after an earlier failure; if creation fails
                // again, no beep plays. Playback errors are logged rather than thrown.
                if (_beepPlayer == null && !InitBeepPlayer()) return;
                _beepPlayer.PlayAudioResource(Resource.Raw.beep);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
            }
        }
        #endregion
    }
}
