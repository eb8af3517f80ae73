using System.Threading;
using Android.Hardware.Camera2;

namespace Ozeki.Droid
{
    /// <summary>
    /// Hears how configuring a capture session ended: SessionConfigureFinished is set, and Session is
    /// the session (null when it failed).
    /// </summary>
    internal class OzAndroidCaptureSessionHandler : CameraCaptureSession.StateCallback
    {
        public ManualResetEventSlim SessionConfigureFinished { get; } = new ManualResetEventSlim();

        public CameraCaptureSession Session { get; private set; }

        public override void OnConfigured(CameraCaptureSession session)
        {
            Session = session;
            SessionConfigureFinished.Set();
        }

        public override void OnConfigureFailed(CameraCaptureSession session)
        {
            Session = null;
            SessionConfigureFinished.Set();
        }
    }
}
