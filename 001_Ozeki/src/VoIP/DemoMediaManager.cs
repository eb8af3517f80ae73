using System.Threading;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The media manager of a call that plays the demo notice first: until the demo has been
    /// played the application's own media is not sent into the call, which carries the notice.
    /// </summary>
    internal class DemoMediaManager : CallMediaManagerWrapper
    {
        private int _demoPlayed;

        public DemoMediaManager(AbstractCallMediaManager mediaManager)
            : base(mediaManager)
        {
        }

        public void SetDemoPlayed()
        {
            Interlocked.Exchange(ref _demoPlayed, 1);
        }

        public override void SendMediaData(MediaData mediaData)
        {
            if (Volatile.Read(ref _demoPlayed) == 0)
                return;
            base.SendMediaData(mediaData);
        }
    }
}
