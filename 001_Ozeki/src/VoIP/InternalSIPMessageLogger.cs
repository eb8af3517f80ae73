/*
 * Connects the logging pipeline to SIPMessageLogger by filtering events by code: only received
 * (30009) and sent (30007) SIP message events are forwarded as text, and all others are ignored.
 */
using Ozeki.Common;
using Ozeki.VoIP;


namespace Ozeki.VoIP
{
    internal class InternalSIPMessageLogger : ILogger
    {
        private SIPMessageLogger _logger;

        public InternalSIPMessageLogger(SIPMessageLogger logger)
        {
            _logger = logger;
        }

        void ILogger.Append(LogEvent logEvent)
        {
            if (logEvent.EventCode == 30009)
            {
                _logger.OnSIPMessageReceived(logEvent.Message);
                return;
            }
            if (logEvent.EventCode == 30007)
            {
                _logger.OnSIPMessageSent(logEvent.Message);
                return;
            }
        }
    }
}
