namespace Ozeki.VoIP
{
    /// <summary>
    /// A transfer in a session: the transferor asked for it, the transferee is the party that is
    /// moved. Accepting answers the transferor's REFER and state changes go to the transferor as
    /// NOTIFYs.
    /// </summary>
    public class Transfer
    {
        private readonly object _sync = new object();
        private bool _accepted;
        private bool _rejected;
        private readonly IUpperSession _session;

        public ISessionCall Transferor { get; private set; }
        public ISessionCall Transferee { get; private set; }

        /// <summary>
        /// A transfer forced on a session has no REFER of its own and is handled as a blind one.
        /// </summary>
        public virtual TransferType TransferType { get { return TransferType.BlindTransfer; } }

        public Transfer(ISessionCall transferor, ISessionCall transferee, IUpperSession session)
        {
            Transferor = transferor;
            Transferee = transferee;
            _session = session;
        }

        /// <summary>
        /// Accepts the transfer once; a transfer already accepted or rejected gives false. With
        /// notifyTransfer the transferor's REFER is answered with 202 Accepted.
        /// </summary>
        public bool AcceptTransfer(bool notifyTransfer)
        {
            lock (_sync)
            {
                if (_accepted || _rejected)
                    return false;
                _accepted = true;
            }

            if (notifyTransfer)
                Transferor.Transfer.AcceptTransfer(Transferee.Owner.ExtensionID);

            return true;
        }

        /// <summary>
        /// With notifyTransfer the transferor's REFER is answered with 403.
        /// </summary>
        public void RejectTransfer(bool notifyTransfer)
        {
            lock (_sync)
            {
                if (_accepted || _rejected)
                    return;
                _rejected = true;
            }

            if (notifyTransfer)
                Transferor.Transfer.RejectTransfer();
        }

        /// <summary>
        /// Reports the state to the transferor as a NOTIFY (when notifyTransferor is set), then to
        /// OnNotify. A completed or failed transfer ends the transfer in the session: it becomes
        /// TransferCompleted (the session then hangs up the transferor) or TransferFailed.
        /// </summary>
        public void NotifyTransferState(TransferState transferState, bool notifyTransferor)
        {
            if (notifyTransferor)
                Transferor.Transfer.NotifyTransferStateChanged(new TransferStateChangedEventArgs(GetStatusCode(transferState), null, transferState));

            OnNotify(transferState);

            if (transferState == TransferState.Completed)
                _session.SetSessionState(SessionState.TransferCompleted);
            else if (transferState.IsTransferFailed())
                _session.SetSessionState(SessionState.TransferFailed);
        }

        protected virtual void OnNotify(TransferState transferState)
        {
        }

        /// <summary>
        /// The status code of the sipfrag that tells the transferor the state.
        /// </summary>
        private static int GetStatusCode(TransferState transferState)
        {
            switch (transferState)
            {
                case TransferState.Trying: return 100;
                case TransferState.Accepted: return 202;
                case TransferState.Completed: return 200;
                case TransferState.Busy: return 486;
                case TransferState.NotFound: return 404;
                case TransferState.Rejected: return 603;
                default: return 500;
            }
        }
    }
}
