/*
 * Frame capture that wraps each captured video frame in an Android snapshot and raises
 * OnFrameCaptured with it.
 */
using System;
using Android.Graphics;
using Ozeki.Media;
using Ozeki.Vision;

namespace Ozeki.Droid
{
    public class OzAndroidFrameCapture : Ozeki.Media.FrameCaptureBase
    {
        public event EventHandler<OzSnapshotAndroid> OnFrameCaptured;

        protected override void CallOnFrameCaptured(Ozeki.Media.VideoData data)
        {
            OnFrameCaptured.Raise(this, new OzSnapshotAndroid(data));
        }
    }
}
