/*
 * Video handler that advertises RGB32 as its only supported format. It forwards each frame
 * unchanged through SendData, whether the camera wrapper pushes it or an upstream sender delivers
 * it.
 */
using Ozeki.Media;

namespace Ozeki.Droid
{
    public class OzAndroidCameraVideoSender : Ozeki.Media.VideoHandler
    {
        public OzAndroidCameraVideoSender()
        {
            base.SetSupportedFormats(new VideoFormat[] { new VideoFormat(Ozeki.Media.VideoType.RGB32) });
        }

        public void OnVideoReceivedFromCamera(Ozeki.Media.VideoData video)
        {
            base.SendData(video);
        }

        public override void OnDataReceived(object sender, VideoData data)
        {
            base.SendData(data);
        }
    }
}
