/*
 * Runs a System.Timers.Timer that fires every 30 seconds between calls to Start and Stop. On each
 * tick, its handler enumerates the extensions held by the register container resolved at
 * construction.
 */
using System.Timers;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class SIPExtensionKeepaliveService
    {
        Timer keepaliveTimer;
        ISIPExtensionRegisterContainer sipExtensionContainer;

        public SIPExtensionKeepaliveService(DependencyContainer container)
        {
            // 30 * 1000 milliseconds is 30 seconds. The timer does not tick until Start is called.
            keepaliveTimer = new Timer(30 * 1000);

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

        void keepaliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            foreach (var extension in sipExtensionContainer.GetAllExtensions())
            {
            }
        }
    }
}
