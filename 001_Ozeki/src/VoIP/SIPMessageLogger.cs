using System;
using Ozeki.Common;


namespace Ozeki.VoIP
{
    /// <summary>
    /// This class allows you to observe all the incoming and outgoing SIP traffic of your Softphone.
    /// </summary>
    /// <example>
    /// SIPMessageLogger logger = new SIPMessageLogger();
    /// logger.SIPMessageSent += new EventHandler<Ozeki.Media.VoIPEventArgs<string>>(delegate(object sender, Ozeki.Media.VoIPEventArgs<string> e)
    /// {
    ///   if (cmbSipLogging.InvokeRequired)
    ///   {
    ///     cmbSipLogging.BeginInvoke(new EventHandler<Ozeki.Media.VoIPEventArgs<string>>(OnSIPMessageSent), sender, e);
    ///   }
    ///   else
    ///   {
    ///     OnSIPMessageSent(sender, e);
    /// }});
    /// logger.SIPMessageReceived += new EventHandler<Ozeki.Media.VoIPEventArgs<string>>(delegate(object sender, Ozeki.Media.VoIPEventArgs<string> e)
    /// {
    ///   if (cmbSipLogging.InvokeRequired)
    ///   {
    ///     cmbSipLogging.BeginInvoke(new EventHandler<Ozeki.Media.VoIPEventArgs<string>>(OnSIPMessageReceived), sender, e);
    ///   }
    ///   else
    ///   {
    ///     OnSIPMessageReceived(sender, e);
    ///   }
    /// });
    /// logger.Start();
    /// </example>
    public class SIPMessageLogger
    {
        /// <summary>
        /// Adapter handed to the global Logger; it calls back into this instance for SIP message
        /// events.
        /// </summary>
        private InternalSIPMessageLogger _logger;
        private bool _attached;
        /// <summary>
        /// Guards _attached so Start and Stop on different threads do not attach the adapter twice.
        /// </summary>
        private object _sync;

        /// <summary>
        /// Occurs when the local side receives a SIP message.
        /// </summary>
        public event EventHandler<Ozeki.Media.VoIPEventArgs<string>> SIPMessageReceived;

        /// <summary>
        /// Occurs when the local side sends a SIP message.
        /// </summary>
        public event EventHandler<Ozeki.Media.VoIPEventArgs<string>> SIPMessageSent;


        /// <summary>
        /// Initializes a new instance of the <see cref="SIPMessageLogger"/> class.
        /// </summary>
        public SIPMessageLogger()
        {
            _sync = new object();
            _logger = new InternalSIPMessageLogger(this);
        }


        /// <summary>
        /// Starts the sip logging. This method must be called before the SIP logging can start.
        /// </summary>
        public void Start()
        {
            // Calling Start again while already attached does nothing, so the adapter is never
            // attached twice.
            lock (_sync)
            {
                if (_attached)
                    return;

                // Both the general and the SIP level are set to SIP so that the raw message events
                // 30007 and 30009 reach the adapter.
                LogConfig config = new LogConfig(LogLevel.SIP);
                config.SIPLogLevel = LogLevel.SIP;
                Logger.Attach(_logger, config);
                // Opens the global Logger every time this logger attaches; it is not closed again
                // in Stop.
                Logger.Open();
                _attached = true;
            }
        }

        /// <summary>
        /// Stops the sip logging.
        /// </summary>
        public void Stop()
        {
            // Detaches even when Start was never called; after that Start can attach again.
            lock (_sync)
            {
                Logger.Detach(_logger);
                _attached = false;
            }
        }


        internal void OnSIPMessageReceived(string msg)
        {
            // The delegate is copied first so that a handler removed on another thread cannot
            // leave it null between the check and the call.
            EventHandler<Ozeki.Media.VoIPEventArgs<string>> handler = SIPMessageReceived;
            if (handler != null)
                handler(this, new Ozeki.Media.VoIPEventArgs<string>(msg));
        }

        internal void OnSIPMessageSent(string msg)
        {
            EventHandler<Ozeki.Media.VoIPEventArgs<string>> handler = SIPMessageSent;
            if (handler != null)
                handler(this, new Ozeki.Media.VoIPEventArgs<string>(msg));
        }
    }
}
