/*
 * Detects faces in camera frames with the Mobile Vision FaceDetector and forwards them as events.
 * OzFaceDetector_Android builds a new FaceDetector for each bitmap in accurate mode with tracking
 * on and no classification. It converts the faces, draws them onto the bitmap and raises a single
 * event carrying all of them. OzAndroidFaceDetector builds that detector, ignores empty results
 * and forwards the args when CanRaiseEvent accepts the largest face. Unlike the text recognizer,
 * this code has no busy flag or lock around detection.
 */
using Android.Gms.Vision;
using Android.Gms.Vision.Faces;
using Android.Gms.Vision.Texts;
using Android.Graphics;
using Ozeki;
using Ozeki.Common;
using Ozeki.Platform.Ext.Android;
using Ozeki.Vision;
using System;
using System.Collections.Generic;

namespace Ozeki.Droid
{
    public class OzFaceDetector_Android:OzAndroidBaseDetector
    {
        protected override void ProcessBitmap(Bitmap bitmap)
        {
            if (bitmap == null) return;
            Frame frame = null;
            // Created and disposed for each bitmap instead of being cached across frames.
            FaceDetector detector = null;
            try
            {
                frame = new Frame.Builder().SetBitmap(bitmap).Build();
                detector = new FaceDetector.Builder(OzFrameworkAndroid.AndroidExecutionContext)
                .SetClassificationType(ClassificationType.NoClassifications)
                .SetMode(FaceDetectionMode.Accurate)
                .SetProminentFaceOnly(false)
                .SetTrackingEnabled(true)
                .Build();
                var detectedFaces = detector.Detect(frame);
                if (detectedFaces.Size() > 0)
                {
                    var detectedObjects = new List<OzFace_Android>();
                    for (int i = 0; i < detectedFaces.Size(); i++)
                    {
                        try
                        {
                            var face = ((Face)detectedFaces.ValueAt(i)).AsOzFace();
                            detectedObjects.Add(face);
                        }
                        catch { }
                    }
                    foreach (var item in detectedObjects)
                    {
                        // Each face draws onto the same bitmap; the returned bitmap is ignored.
                        item.Draw(bitmap);
                    }
                    CallOnDetectionOccured(detectedObjects, bitmap);
                    // Returning here skips the recycle branch, so the bitmap stays alive for the
                    // event handlers, while finally still disposes the frame and the detector.
                    return;
                }
                else if (bitmap != null)
                {
                    // With no faces found, the bitmap is recycled here.
                    bitmap.Recycle();
                    bitmap = null;
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured during face detection.");
            }
            finally
            {
                if (frame != null)
                {
                    frame.Dispose();
                    frame = null;
                }
                if (detector != null)
                {
                    detector.Dispose();
                    detector = null;
                }
            }
        }

        #region Events
        public event EventHandler<OzAndroidFaceDetectedEventArgs> DetectionOccured;

        private void CallOnDetectionOccured(List<OzFace_Android> faces, Bitmap bitmap)
        {
            var e = new OzAndroidFaceDetectedEventArgs(faces, bitmap);
            DetectionOccured.Raise(this, e);
        }
        #endregion
    }

    public class OzAndroidFaceDetector : OzAndroidCVDetector<OzAndroidFaceDetectionArgs>
    {
        public OzFaceDetector_Android FaceDetector
        {
            get { return Detector as OzFaceDetector_Android; }
        }
        public OzAndroidFaceDetector(int delay)
            : base(delay)
        {
        }

        protected override IImageProcesserWrapper ConstructDetector()
        {
            var detector = new OzFaceDetector_Android();
            detector.DetectionOccured += Detector_DetectionOccured;
            return detector;
        }

        private void Detector_DetectionOccured(object sender, OzAndroidFaceDetectedEventArgs e)
        {
            // Skips results whose list is empty, for example when every face failed conversion.
            if (e.Info.Count == 0) return;
            var detectionArgs = new OzAndroidFaceDetectionArgs(e);
            // Gating looks only at the largest detected face.
            if (CanRaiseEvent(detectionArgs.LargestObject))
            {
                CallOnDetectionOccured(detectionArgs);
            }
        }

        /// <summary>
        /// Same order as the text detector: detach the detector from the handler and dispose the
        /// handler first, then unsubscribe and dispose the detector, then the base.
        /// </summary>
        protected override void SafeDispose()
        {
            if (ProcesserHandler != null)
            {
                ProcesserHandler.RemoveProcesser(Detector);
                ProcesserHandler.Dispose();
                ProcesserHandler = null;
            }
            if (FaceDetector != null)
            {
                FaceDetector.DetectionOccured -= Detector_DetectionOccured;
                FaceDetector.Dispose();
            }

            base.SafeDispose();
        }
    }
}
