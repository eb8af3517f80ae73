/*
 * Sends periodic keep-alive traffic for a SIP client, either by re-sending REGISTER through the
 * register manager or by sending OPTIONS through the options manager, depending on the mode. A
 * System.Timers timer drives it: the timer is started when registration succeeds and stopped when
 * the state becomes NotRegistered or Error, through the RegStateChanged subscription made in the
 * constructor. _started records whether the manager is meant to be running regardless of mode, so
 * switching from NONE to another mode can resume the timer. Mode and interval changes run under
 * Sync, and Close detaches the events and disposes the timer.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    using System.Timers;

    public  class KeepAliveManager : SIPUAManagerBase, IKeepAliveManager
    {
        private readonly ISIPClientConfiguration _config;
        private bool _started;
        private KeepAliveMode _mode;
        private Timer _keepAliveTimer;
        private readonly IRegisterManager _registerManager;
        private readonly IOptionsManager _optionsManager;

        public KeepAliveManager(SIPUAManagerBaseArgs args, ISIPClientConfiguration config, IRegisterManager registerManager, IOptionsManager optionsManager): base(args)
        {
            _config = config;
            _registerManager = registerManager;
            _optionsManager = optionsManager;
            _registerManager.RegStateChanged += Register_RegStateChanged;
            // The timer is created disabled; its interval is set by SetKeepAliveInterval below,
            // and it only runs once Start is called.
            _keepAliveTimer = new Timer {Enabled = false};
            _keepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;
            SetKeepAliveMode(config.KeepAliveMode);
            SetKeepAliveInterval(config.KeepAliveInterval);
        }

        public void Start()
        {
            // _started is set even when the mode is NONE, so a later switch to a real mode knows
            // the timer should be running.
            if (_started)
            {
                return;
            }
            _started = true;
            if (_mode == KeepAliveMode.NONE)
            {
                return;
            }

            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Start();
                LogManager.LogWithCode(Logger, 70033, "Keep-alive timer started");
            }
        }

        internal void Stop()
        {
            if (!_started)
            {
                return;
            }
            _started = false;
            if (_mode == KeepAliveMode.NONE)
            {
                return;
            }
            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Stop();
                LogManager.LogWithCode(Logger, 70033, "Keep-alive timer stopped");
            }
        }
        
        public bool SetKeepAliveMode(KeepAliveMode mode)
        {
            lock (Sync)
            {
                if (mode == _mode)
                {
                    return false;
                }
                // Stop and Start are only cycled when switching to or from NONE. For example,
                // going from REGISTER to OPTIONS leaves the timer running, and the next tick picks
                // up the new _mode. Going from NONE to REGISTER while started runs Stop and then
                // Start, which starts the timer.
                bool startNeeded = _started;
                if (_mode == KeepAliveMode.NONE || mode == KeepAliveMode.NONE)
                {
                    Stop();
                }
                _mode = mode;
                if (startNeeded)
                {
                    Start();
                }
                LogManager.LogWithCode(Logger, 70045, mode);
                // This also starts the timer when registration had already succeeded before the
                // mode was set; Start returns early if the manager is already started.
                if (InstanceInfo.RegInfo.State == RegState.RegistrationSucceeded)
                {
                    Start();
                }     
                return true;
            }
        }

        public bool SetKeepAliveInterval(int value)
        {
            lock (Sync)
            {
                // Values below 5 seconds are rejected with VoIPException 10020; a value of exactly
                // 5 passes.
                if (value < 5)
                {
                    LogManager.LogWithCode(Logger, 70046, value);
                    throw new VoIPException(10020, "Keep-alive interval must be greater than 5 seconds.", null);
                }
                bool startNeeded = _started;
                Stop();
                if (_keepAliveTimer != null)
                {
                    // The timer interval is in milliseconds, so a value of 30 becomes 30000.
                    _keepAliveTimer.Interval = value*1000;
                }
                // The value is written back to the configuration, so the config reflects the
                // interval in use.
                _config.KeepAliveInterval = value;
                LogManager.LogWithCode(Logger, 70047, value);
                if (startNeeded)
                {
                    Start();
                }
                return true;
            }
        }

        private void KeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The handler runs on a timer thread without taking Sync, so _mode is read once into a
            // local. That keeps the mode that is logged and the mode that is acted on the same.
            KeepAliveMode mode = _mode;
            if (mode == KeepAliveMode.NONE)
            {
                return;
            }
            // The interval is logged in seconds, so 30000 ms shows as 30.
            LogManager.LogWithCode(Logger, 70044, mode, _keepAliveTimer.Interval / 1000d);
            OnKeepAliveRequested(mode);
        }

        private void Register_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            if (e.State == RegState.RegistrationSucceeded)
            {
                Start();
            }

            // Any other state, such as RegistrationRequested, leaves the timer unchanged.
            if (e.State == RegState.NotRegistered || e.State == RegState.Error)
            {
                Stop();
            }
        }

        private void OnKeepAliveRequested(KeepAliveMode mode)
        {
            if (mode == KeepAliveMode.NONE)
            {
                return;
            }
            
            // The return values of both send calls are ignored, so a failed keep-alive does not
            // stop the timer.
            if (mode == KeepAliveMode.REGISTER)
            {
                _registerManager.SendRegisterRequest();
                return;
            }

            if (mode == KeepAliveMode.OPTIONS)
            {
                _optionsManager.SendOptions();
                return;
            }
        }
        
        public override void Close()
        {
            _registerManager.RegStateChanged -= Register_RegStateChanged;
            // The null check and reset make a second Close harmless, and Start and Stop skip the
            // timer once it is null.
            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Stop();
                _keepAliveTimer.Elapsed -= KeepAliveTimer_Elapsed;
                _keepAliveTimer.Dispose();
                _keepAliveTimer = null;
            }
        }
    }
}
