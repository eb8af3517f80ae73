using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Gms.Vision;
using Android.Gms.Vision.Faces;
using Android.Graphics;
using Ozeki;
using Ozeki.Droid;
using Ozeki.Media;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The phone's camera streams into its connection, which saves snapshots; the vision connections
    /// find the face and the text of the camera's generated scene; the sound player beeps.
    /// </summary>
    [Collection("Phone")]
    public class CameraTests
    {
        readonly DevicePhone _phone;

        public CameraTests(DevicePhone phone)
        {
            _phone = phone;
        }

        static OzC_AndroidCamera connectedCamera()
        {
            var camera = OzConnectionManager.Instance.GetItems().OfType<OzC_AndroidCamera>().First();
            camera.Connect();
            Assert.Equal(OzConnectionState.CONNECTED, camera.ConnectionState);
            return camera;
        }

        /// <summary>
        /// The next frame of the camera, as a bitmap.
        /// </summary>
        static Bitmap nextFrame(OzC_Camera camera)
        {
            var frames = new Frames();
            var connector = new MediaConnector();
            connector.Connect(camera.VideoChannel, frames);
            try
            {
                Assert.True(frames.Received.TryTake(out var frame, 5000), "no frame");
                return BitmapFactory.DecodeByteArray(frame.Data, 0, frame.Data.Length);
            }
            finally
            {
                connector.Dispose();
            }
        }

        sealed class Frames : VideoReceiver
        {
            public BlockingCollection<VideoData> Received { get; } = new BlockingCollection<VideoData>();

            protected override void OnDataReceived(object sender, VideoData data)
            {
                Received.TryAdd(data);
            }
        }

        [Fact]
        public void CameraConnectsAtStartAndDeliversFrames()
        {
            _phone.WaitFor(@"\[Camera1\] Connected$", 0);
            var frame = nextFrame(connectedCamera());
            Assert.Equal((640, 480), (frame.Width, frame.Height));
        }

        [Fact]
        public void SnapshotIsSavedAsPngOfThePicture()
        {
            var camera = connectedCamera();
            var file = System.IO.Path.Combine(_phone.DataDir, "quadrants.png");
            using (var stream = File.Create(file))
                VideoFilterTests.Quadrants().Compress(Bitmap.CompressFormat.Png, 100, stream);
            var mark = _phone.Type("camera " + file);
            _phone.WaitFor("^camera: the cameras see ", mark);
            try
            {
                // The frame on its way when the picture changed may be of the scene; the later ones are not.
                for (int i = 0; i < 3; i++)
                    nextFrame(camera);
                mark = _phone.Type($"chat {camera.Name} snapshot");
                var line = _phone.WaitFor($@"from {camera.Name} to admin: Snapshot saved: \S+\.png$", mark);
                var snapshot = BitmapFactory.DecodeFile(line.Substring(line.IndexOf("Snapshot saved: ") + 16));
                Assert.Equal((640, 480), (snapshot.Width, snapshot.Height));
                VideoFilterTests.AssertQuadrants(snapshot, 0, 1, 2, 3);
            }
            finally
            {
                mark = _phone.Type("camera scene");
                _phone.WaitFor("^camera: the cameras see the scene$", mark);
                // Frames of the quadrants may still be on their way; the tests after this one want the scene.
                for (int i = 0; i < 3; i++)
                    nextFrame(camera);
            }
        }

        [Fact]
        public void MjpegReceiverWritesEachPictureWithItsPartHeader()
        {
            var camera = connectedCamera();
            var receiver = OzMJPEGVideoReceiverFactory.Instance.CreateVideoReceiver();
            var output = new MemoryStream();
            receiver.WriteFrame(output);
            var connector = new MediaConnector();
            connector.Connect(camera.VideoChannel, receiver);
            nextFrame(camera);
            connector.Dispose();
            receiver.WriteFrame(output);

            var bytes = output.ToArray();
            var text = Encoding.ASCII.GetString(bytes);
            var header = "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: ";
            var pictures = new List<Bitmap>();
            for (int start = 0; start < bytes.Length; )
            {
                Assert.Equal(header, text.Substring(start, header.Length));
                int end = text.IndexOf("\r\n\r\n", start);
                int length = int.Parse(text.Substring(start + header.Length, end - start - header.Length));
                pictures.Add(BitmapFactory.DecodeByteArray(bytes, end + 4, length));
                start = end + 4 + length;
            }
            // The blank default picture before the first frame, then the camera's.
            Assert.Equal(2, pictures.Count);
            Assert.Equal(0, pictures[0].GetPixel(0, 0));
            Assert.NotEqual(0, pictures[1].GetPixel(0, 0));
        }

        [Fact]
        public void FaceDetectorReportsTheFaceWithABeep()
        {
            var found = (Face)new FaceDetector.Builder(Application.Context).Build()
                .Detect(new Frame.Builder().SetBitmap(nextFrame(connectedCamera())).Build()).ValueAt(0);
            var face = OzConnectionManager.Instance.GetItems().OfType<OzVision_Android_Face>().First();
            var mark = _phone.Type($"connect {face.Name}");
            try
            {
                // The largest face the detector finds on the camera's picture.
                _phone.WaitFor($@"from {face.Name} to : Camera1: Face detected\. Position: {(int)found.Position.X},{(int)found.Position.Y}, size: {(int)found.Width}x{(int)found.Height}$", mark);
                _phone.WaitFor("^Sound: beep.wav$", mark);
            }
            finally
            {
                face.Disconnect("");
            }
        }

        [Fact]
        public void TextRecognizerReadsTheText()
        {
            connectedCamera();
            var text = OzConnectionManager.Instance.GetItems().OfType<OzVision_Android_Text>().First();
            var mark = _phone.Type($"connect {text.Name}");
            try
            {
                _phone.WaitFor($"from {text.Name} to : Camera1: CAMERA 0$", mark);
            }
            finally
            {
                text.Disconnect("");
            }
        }

        [Fact]
        public void TextDetectorReportsEachNewTextAndHoldsTheLastOne()
        {
            Bitmap picture(params string[] lines)
            {
                var bitmap = Bitmap.CreateBitmap(320, 240, Bitmap.Config.Argb8888);
                var canvas = new Canvas(bitmap);
                canvas.DrawRect(new Rect(0, 0, 320, 240), new Paint { Color = Color.White });
                for (int i = 0; i < lines.Length; i++)
                    canvas.DrawText(lines[i], 20, 80 + 100 * i, new Paint { TextSize = 40 });
                return bitmap;
            }
            var reported = new List<string>();
            var detector = new OzAndroidTextDetector(60);
            detector.OnDetectionOccured += (sender, e) => reported.Add(e.TextArgs.DetectedText.Text);
            detector.TextDetector.Process(picture("STOP", "EXIT 12"));
            // The last text again, within the delay.
            detector.TextDetector.Process(picture("EXIT 12"));
            Assert.Equal(new[] { "STOP", "EXIT 12" }, reported);
        }

        [Fact]
        public void SoundPlayerPlaysTheBeep()
        {
            var mark = _phone.Mark;
            new OzSoundPlayerAndroid().PlayAudioResource(Ozeki.Platform.Ext.Android.Resource.Raw.beep);
            _phone.WaitFor("^Sound: beep.wav$", mark);
        }

        [Fact]
        public void SoundPlayerRefusesAMissingSound()
        {
            Assert.Throws<InvalidOperationException>(() => new OzSoundPlayerAndroid().PlayAudioResource(0x7f07ffff));
        }

        [Fact]
        public void DisconnectedCameraTakesNoSnapshot()
        {
            var camera = connectedCamera();
            camera.Disconnect("test");
            try
            {
                var mark = _phone.Type($"chat {camera.Name} snapshot");
                _phone.WaitFor($"from {camera.Name} to admin: No snapshot: the camera is not connected$", mark);
            }
            finally
            {
                camera.Connect();
            }
        }

        [Fact]
        public void CameraInUseDoesNotConnect()
        {
            connectedCamera();
            var twin = new OzC_AndroidCamera { Name = "CameraTwin", Settings = new OzVideoDeviceSettings { DeviceID = "0" } };
            var mark = _phone.Mark;
            twin.Connect();
            Assert.Equal(OzConnectionState.ERROR, twin.ConnectionState);
            _phone.WaitFor(@"\[CameraTwin\] Connecting failed: the camera did not start \(Unknown\)$", mark);
        }

        [Fact]
        public void UnknownCameraDoesNotConnect()
        {
            var ghost = new OzC_AndroidCamera { Name = "CameraGhost", Settings = new OzVideoDeviceSettings { DeviceID = "7" } };
            var mark = _phone.Mark;
            ghost.Connect();
            Assert.Equal(OzConnectionState.ERROR, ghost.ConnectionState);
            _phone.WaitFor(@"\[CameraGhost\] Connecting failed: no camera 7$", mark);
        }
    }
}
