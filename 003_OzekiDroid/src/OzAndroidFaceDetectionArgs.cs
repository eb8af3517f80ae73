using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// A face detection; the detected object is the largest face (by area).
    /// </summary>
    public class OzAndroidFaceDetectionArgs : OzAndroidCVDetectionArgs
    {
        public List<OzFace_Android> Faces { get; private set; }

        public OzFace_Android LargestObject
        {
            get { return (OzFace_Android)DetectedObject; }
        }

        public OzAndroidFaceDetectionArgs(OzAndroidFaceDetectedEventArgs e)
            : base(e.Frame, e.Info.OrderByDescending(f => f.Width * f.Height).FirstOrDefault())
        {
            Faces = e.Info;
        }
    }
}
