/*
 * Runs a System.Timers.Timer that, while started, fires every 30 seconds on a thread-pool thread
 * and reads all extensions from the register container at each tick. Start and Stop only switch
 * the timer, which is created stopped in the constructor.
 */
using Ozeki.Common;
using Timer = System.Timers.Timer;

namespace Ozeki.VoIP
{
    internal class SIPExtensionKeepaliveService
    {
        Timer keepaliveTimer;
        ISIPExtensionRegisterContainer sipExtensionContainer;
        public SIPExtensionKeepaliveService(DependencyContainer container)
        {
            
            // The interval is in milliseconds, so 30000 is 30 seconds.
            keepaliveTimer = new Timer(30000);
            sipExtensionContainer = container.Resolve<ISIPExtensionRegisterContainer>();
            keepaliveTimer.Elapsed += keepaliveTimer_Elapsed;
        }

        public void Start()
        {
            keepaliveTimer.Start();
        }

        public void Stop()
        {
            keepaliveTimer.Stop();
        }

        void keepaliveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var sipExtensions = sipExtensionContainer.GetAllExtensions();
            foreach (ISIPExtension ext in sipExtensions)
            {
            }
        }
    }
}
