namespace Ozeki
{
    /// <summary>
    /// Creates the receivers that forward video to web pages. A platform installs its own with
    /// SetInstance.
    /// </summary>
    public abstract class OzMJPEGVideoReceiverFactory
    {
        public static OzMJPEGVideoReceiverFactory Instance { get; private set; }

        public static void SetInstance(OzMJPEGVideoReceiverFactory instance)
        {
            Instance = instance;
        }

        public abstract OzMJPEGVideoReceiver_ForwardToWebpage CreateVideoReceiver();
    }
}
