/*
 * Recognizes text in camera frames with the Google Mobile Vision TextRecognizer and passes each
 * recognized block up to a camera-level vision component. OzTextRecognizer_Android receives
 * bitmaps in ProcessBitmap, runs recognition and raises one DetectionOccured per text block, each
 * carrying the same bitmap. OzAndroidTextDetector builds that recognizer, wraps each event in
 * OzAndroidTextDetectionArgs and forwards it only when the inherited CanRaiseEvent accepts it.
 * OzVision_Android_Text keeps one OzAndroidTextDetector per camera and routes the camera's video
 * through FrameCapture into that detector's processer handler. It then drops texts shorter than
 * MinTextLength and, unless AllowSameTextDetection is set, texts it has already reported. DoInit
 * has to run before StartFiltering, because it creates the detector dictionary and the seen-text
 * list.
 */
using Android.Gms.Vision;
using Android.Gms.Vision.Texts;
using Android.Graphics;
using Ozeki;
using Ozeki.Common;
using Ozeki.Platform.Ext.Android;
using Ozeki.Vision;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
    /// <summary>
    /// Event data for one recognized text block and the frame it came from; equality and hashing
    /// use only the text block, so two events with the same block but different frames compare
    /// equal.
    /// </summary>
    public class OzAndroidTextDetectedEventArgs : EventArgs
    {
        public OzDetectedTextBlock DetectedText { get; private set; }
        public Bitmap DetectedFrame { get; private set; }
        internal OzAndroidTextDetectedEventArgs(OzDetectedTextBlock text, Bitmap frame)
        {
            this.DetectedText = text;
            this.DetectedFrame = frame;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is OzAndroidTextDetectedEventArgs)) return false;
            return DetectedText.Equals((obj as OzAndroidTextDetectedEventArgs).DetectedText);
        }

        public override int GetHashCode()
        {
            return DetectedText.GetHashCode();
        }
    }

    /// <summary>
    /// Adapts a text event to the shared detection-args base by passing its frame and null as the
    /// base arguments, and keeps the whole text event in TextArgs.
    /// </summary>
    public class OzAndroidTextDetectionArgs : OzAndroidCVDetectionArgs
    {
        public OzAndroidTextDetectedEventArgs TextArgs { get; set; }
        public OzAndroidTextDetectionArgs(OzAndroidTextDetectedEventArgs e)
            : base(e.DetectedFrame, null)
        {
            this.TextArgs = e;
        }
    }


    public class OzTextRecognizer_Android : OzAndroidBaseDetector
    {
        /// <summary>
        /// The lock object is static, so every recognizer instance, across all cameras, runs at
        /// most one detection at a time.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Busy flag that is checked both outside and inside the lock; frames that arrive while a
        /// detection is running are dropped, not queued.
        /// </summary>
        private bool _isDetecting = false;
        /// <summary>
        /// Built lazily on the first frame from the Android execution context and then reused for
        /// later frames; only the Frame is disposed after each run.
        /// </summary>
        private TextRecognizer detector = null;

        protected override void ProcessBitmap(Bitmap bitmap)
        {
            if (bitmap == null) return;
            // Unlocked fast path that skips a busy frame without blocking on the lock.
            if (_isDetecting) return; //the processer is busy
            lock (_sync)
            {
                // Checked again under the lock, because another thread may have set the flag
                // between the first check and acquiring the lock.
                if (_isDetecting) return; //the processer is busy
                _isDetecting = true;
                Frame frame = null;
                try
                {
                    frame = new Frame.Builder().SetBitmap(bitmap).Build();
                    if (detector == null)
                    {
                        detector = new TextRecognizer.Builder(OzFrameworkAndroid.AndroidExecutionContext).Build();
                    }
                    var textBlocks = detector.Detect(frame);
                    if (textBlocks.Size() > 0)
                    {
                        // A block that fails conversion is skipped silently, and the remaining
                        // blocks each raise their own event with the same bitmap.
                        var detectedObjects = new List<OzDetectedTextBlock>();
                        for (int i = 0; i < textBlocks.Size(); i++)
                        {
                            try
                            {
                                var tb = ((TextBlock)textBlocks.ValueAt(i)).AsDetectedText();
                                detectedObjects.Add(tb);
                            }
                            catch { }
                        }
                        foreach (var item in detectedObjects)
                        {
                            CallOnDetectionOccured(item, bitmap);
                        }
                    }
                    else if (bitmap != null)
                    {
                        // With no text found, the bitmap is recycled here. When text is found it
                        // is left alive, because the events pass it on to their handlers.
                        bitmap.Recycle();
                        bitmap = null;
                    }
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(ex, "An error occured during text detection.");
                }
                finally
                {
                    if (frame != null)
                    {
                        frame.Dispose();
                        frame = null;
                    }
                    // Cleared in finally so that a failed detection does not leave the recognizer
                    // reporting busy and ignoring every later frame.
                    _isDetecting = false;
                }
            }
        }
        #region Events
        public event EventHandler<OzAndroidTextDetectedEventArgs> DetectionOccured;

        private void CallOnDetectionOccured(OzDetectedTextBlock text, Bitmap bitmap)
        {
            var e = new OzAndroidTextDetectedEventArgs(text, bitmap);
            DetectionOccured.Raise(this, e);
        }
        #endregion
    }

    /// <summary>
    /// Per-camera wrapper whose base class receives the sensing delay and builds the recognizer
    /// through ConstructDetector.
    /// </summary>
    public class OzAndroidTextDetector : OzAndroidCVDetector<OzAndroidTextDetectionArgs>
    {
        public OzTextRecognizer_Android TextDetector
        {
            // Null when Detector is not an OzTextRecognizer_Android.
            get { return Detector as OzTextRecognizer_Android; }
        }
        public OzAndroidTextDetector(int delay)
            : base(delay)
        {
        }

        protected override IImageProcesserWrapper ConstructDetector()
        {
            var detector = new OzTextRecognizer_Android();
            detector.DetectionOccured += Detector_DetectionOccured;
            return detector;
        }

        private void Detector_DetectionOccured(object sender, OzAndroidTextDetectedEventArgs e)
        {
            var detectionArgs = new OzAndroidTextDetectionArgs(e);
            // Whether the event is forwarded is decided by the inherited CanRaiseEvent, which is
            // given the original text event rather than the wrapped args.
            if (CanRaiseEvent(detectionArgs.TextArgs))
            {
                CallOnDetectionOccured(detectionArgs);
            }
        }

        /// <summary>
        /// The recognizer is first removed from the processer handler and the handler disposed, so
        /// no more frames reach it. Only then is the recognizer unsubscribed and disposed, and the
        /// base cleaned up last.
        /// </summary>
        protected override void SafeDispose()
        {
            if (ProcesserHandler != null)
            {
                ProcesserHandler.RemoveProcesser(Detector);
                ProcesserHandler.Dispose();
                ProcesserHandler = null;
            }
            if (TextDetector != null)
            {
                TextDetector.DetectionOccured -= Detector_DetectionOccured;
                TextDetector.Dispose();
            }

            base.SafeDispose();
        }
    }


    [DataContract(Name = "OzVision_Android_Text" ,Namespace = "Ozeki.Android")]
    public class OzVision_Android_Text : OzVision_Android
    {
        /// <summary>
        /// Texts already reported, shared by all cameras; it suppresses repeats when
        /// AllowSameTextDetection is false and is cleared whenever any camera stops filtering.
        /// </summary>
        private List<string> _detectedText;
        /// <summary>
        /// Maps each filtered camera to its own detector; the reverse lookup in the detection
        /// handler depends on each detector appearing only once.
        /// </summary>
        private ConcurrentDictionary<OzC_Camera, OzAndroidTextDetector> _activeFilters;

        [OzA_Form("AllowSameText", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "Vision", GroupBox = "Detection", After = "Allow same text detection", Description = "Check if you would like to detect the same text multiple times.", Order = 999)]
        [DataMember]
        public bool AllowSameTextDetection { get; set; }

        [OzA_Form("MinTextLength", Label = "Minimum length", Type = typeof(OzGPC_NumberPickerInt), InitParameters = new object[] { "MinTextLength", 1, 1, int.MaxValue }, Description = "Please set the minimum length of the text you wish to detect.", Order = 999, TabPage = "Vision", GroupBox = "Detection")]
        [DataMember]
        public int MinTextLength { get; set; }

        public OzVision_Android_Text()
        {
            // MinTextLength is not set here, so it stays at 0 until configured and every text
            // passes the length check.
            AllowSameTextDetection = false;
        }

        /// <summary>
        /// Creates the Text subfolder under FilterDir plus the per-camera map and the seen-text
        /// list; StartFiltering and the detection handler rely on both collections.
        /// </summary>
        protected override void DoInit()
        {
            FilterSpecificDir = Path.Combine(FilterDir, "Text");
            _activeFilters = new ConcurrentDictionary<OzC_Camera, OzAndroidTextDetector>();
            OzFileManager.CreateDirIfNe(FilterSpecificDir);
            _detectedText = new List<string>();
        }

        protected override void StartFiltering(OzC_Camera camera)
        {
            // Restarting a camera that is already filtering first tears down its old detector, so
            // each camera keeps exactly one detector.
            if (_activeFilters.ContainsKey(camera)) StopFiltering(camera);
            var detector = new OzAndroidTextDetector(DelayBetweenSensing);
            _activeFilters.TryAdd(camera, detector);

            //bind up events
            WireUpCameraEvent(camera);
            detector.OnDetectionOccured += Detector_OnDetectionOccured;
            //bind streams
            Connector.Connect(camera.VideoChannel, FrameCapture);
            // Completes the chain camera video, then FrameCapture, then detector; both stages are
            // started only after they are connected.
            Connector.Connect(FrameCapture, detector.ProcesserHandler);
            FrameCapture.Start();
            detector.ProcesserHandler.Start();
        }

        protected override void StopFiltering(OzC_Camera camera)
        {
            // Does nothing for a null camera or one with no active detector.
            if (camera == null || (!_activeFilters.ContainsKey(camera))) return;
            WireDownCameraEvent(camera);
            // Clears the seen-text list for all cameras, not only the one being stopped, so texts
            // seen before can be reported again.
            if (_detectedText != null) _detectedText.Clear();
            OzAndroidTextDetector detector;
            if (!_activeFilters.TryRemove(camera, out detector)) return;
            detector.OnDetectionOccured -= Detector_OnDetectionOccured;
            // Teardown mirrors StartFiltering: stop the capture and handler, disconnect in the
            // reverse order of connecting, then dispose the detector.
            FrameCapture.Stop(true);
            detector.ProcesserHandler.Stop();

            Connector.Disconnect(FrameCapture, detector.ProcesserHandler);
            Connector.Disconnect(camera.VideoChannel, FrameCapture);

            detector.Dispose();
        }

        private void Detector_OnDetectionOccured(object sender, OzAndroidTextDetectionArgs e)
        {
            var textDetected = e.TextArgs.DetectedText.Text;
            // Example: with MinTextLength 3, "OK" (length 2) is dropped and "EXIT" (length 4)
            // passes.
            if (textDetected.Length < MinTextLength) return;
            // This unlocked lookup is a quick filter; AddToDetected checks again under the lock
            // before adding.
            if (!AllowSameTextDetection && _detectedText.Contains(textDetected)) return;
            AddToDetected(textDetected);
            // Finds the camera whose detector equals the sender; if none matches, the default pair
            // yields a null Key.
            var camera = _activeFilters.FirstOrDefault(t => t.Value.Equals(sender)).Key;
            ProcessDetected(camera as IOzVision, e, textDetected);
        }

        private void AddToDetected(string text)
        {
            // Returns early after disposal, when the list is null, or when the text is already
            // listed; the check is repeated under the lock.
            if (_detectedText == null || _detectedText.Contains(text)) return;
            lock (_detectedText)
            {
                if (_detectedText.Contains(text)) return;
                _detectedText.Add(text);
            }
        }

        protected override void SetSensingDelay(int sensingDelay)
        {
            // Pushes the new delay to running detectors; detectors created later take
            // DelayBetweenSensing in StartFiltering.
            if (_activeFilters == null || _activeFilters.Count == 0) return;
            foreach (var i in _activeFilters)
            {
                i.Value.Delay = sensingDelay;
            }
        }

        /// <summary>
        /// Stops every camera in CameraList (cameras without a detector are ignored), then drops
        /// the seen-text list so AddToDetected does nothing from then on.
        /// </summary>
        protected override void SafeDispose()
        {
            foreach (var i in CameraList)
            {
                StopFiltering(i);
            }
            if (_detectedText != null)
            {
                _detectedText.Clear();
                _detectedText = null;
            }

            base.SafeDispose();
        }

    }



}
