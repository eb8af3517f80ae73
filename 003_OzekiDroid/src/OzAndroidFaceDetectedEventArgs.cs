using System;
using System.Collections.Generic;
using Android.Graphics;

namespace Ozeki.Droid
{
    /// <summary>
    /// The faces found on a frame (Info), and the frame with their outlines.
    /// </summary>
    public class OzAndroidFaceDetectedEventArgs : EventArgs
    {
        public List<OzFace_Android> Info { get; private set; }
        public Bitmap Frame { get; private set; }

        public OzAndroidFaceDetectedEventArgs(List<OzFace_Android> faces, Bitmap frame)
        {
            Info = faces;
            Frame = frame;
        }
    }
}
