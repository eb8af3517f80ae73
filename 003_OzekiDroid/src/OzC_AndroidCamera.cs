using System;
using System.IO;
using System.Runtime.Serialization;
using Android.Graphics;
using Ozeki.Media;

namespace Ozeki.Droid
{
    /// <summary>
    /// A camera of the phone as a connection; its snapshots are PNG files in the data folder's
    /// Snapshots folder.
    /// </summary>
    [OzA_NiceTypeName("Android camera", ShortName = "Camera")]
    [DataContract(Name = "OzC_AndroidCamera", Namespace = "Ozeki.Android")]
    public class OzC_AndroidCamera : OzC_Camera
    {
        private OzSnapshotHandlerAndroid _snapshots;
        private MediaConnector _connector;

        /// <summary>
        /// Once connected, the snapshot handler keeps the camera's last picture.
        /// </summary>
        protected override void PerformConnect()
        {
            base.PerformConnect();
            if (_snapshots == null)
            {
                _snapshots = new OzSnapshotHandlerAndroid();
                _connector = new MediaConnector();
            }
            _connector.Connect(VideoChannel, _snapshots);
        }

        protected override string TakeSnapshot()
        {
            var snapshot = _snapshots?.TakeSnapshot();
            var bitmap = snapshot?.ToImage() as Bitmap;
            if (bitmap == null)
                return "No snapshot: the camera has sent no picture yet";

            var dir = System.IO.Path.Combine(OzFileManager.DataDir, "Snapshots");
            OzFileManager.CreateDirIfNe(dir);
            var path = OzFileManager.UniqueFileNameFirstPossible(dir, Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
            using (var file = File.Create(path))
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, file);
            return "Snapshot saved: " + path;
        }
    }
}
