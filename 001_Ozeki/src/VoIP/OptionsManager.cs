namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Common;

    /// <summary>
    /// Sends SIP OPTIONS requests for a user agent and passes on both incoming OPTIONS and
    /// responses. The _optionsRequested flag allows only one outstanding request: SendOptions sets
    /// it, and OnResponseReceived clears it under the same lock.
    /// </summary>
    public class OptionsManager : SIPUAManagerBase, IOptionsManager, IOptionsReceiver, ISIPReceiver<OptionsResult, OptionsResult>
    {
        private IOptionsSenderUA _optionsHandler;
        /// <summary>
        /// True from the time a request is sent until its response arrives.
        /// </summary>
        private bool _optionsRequested;

        public OptionsManager(SIPUAManagerBaseArgs args)
            : base(args)
        {
            _optionsHandler = DependencyContainer.Resolve<IOptionsSenderUA>();
        }

        public event EventHandler<OptionsResult> OptionsReceived;

        public event EventHandler<OptionsResult> ResponseReceived;

        public bool SendOptions()
        {
            lock (Sync)
            {
                if (!InstanceInfo.IsActive)
                    return false;

                // While an earlier request is unanswered, another send is refused with false.
                if (_optionsRequested)
                    return false;

                LogManager.LogWithCode(Logger, 70050);
                _optionsRequested = true;
                SIPAddress identity = InstanceInfo.Identity;
                // Each request takes the next CSeq from the shared sequencer.
                int nextCSeq = CSequencer.GetNextCSeq();
                _optionsHandler.SendOptionsRequest(this, nextCSeq, identity, InstanceInfo.Transport);

                return true;
            }
        }

        public void OnRequestReceived(OptionsResult args)
        {
            if (OptionsReceived != null)
                OptionsReceived(this, args);
        }

        public void OnResponseReceived(OptionsResult result)
        {
            lock (Sync)
            {
                // The flag is cleared before handlers run, so a handler can send the next request
                // right away.
                _optionsRequested = false;
            }

            if (ResponseReceived != null)
            {
                ResponseReceived(this, result);
            }
        }

        public int GetResponseCode()
        {
            // Incoming OPTIONS are always given the code 200.
            return 200;
        }

        public override void Close()
        {
        }
    }
}
