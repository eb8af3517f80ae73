/*
 * Factory that, once TakeOver installs it as the shared instance, makes the MJPEG web forwarder
 * create Android receivers.
 */
namespace Ozeki.Droid
{
    public class OzMJPEGVideoReceiverFactory_Android : Ozeki.OzMJPEGVideoReceiverFactory
    {
        public static void TakeOver()
        {
            OzMJPEGVideoReceiverFactory.SetInstance(new OzMJPEGVideoReceiverFactory_Android());
        }

        public override Ozeki.OzMJPEGVideoReceiver_ForwardToWebpage CreateVideoReceiver()
        {
            return new OzMJPEGVideoReceiver_Android();
        }
    }
}
