/*
 * The session side of REFER handling, paired with a local refer manager. Transfer requests from
 * the local side arrive at OnBlindTransferRequested or OnAttendedTransferRequested. These remember
 * the args and raise events for the session. The session then answers with AcceptTransfer or
 * RejectTransfer, which stamp a response with the remembered CallID and CSeq and pass it to the
 * receiver's OnResponseReceived. The receiver can use those two values to find the task that sent
 * the request. The remaining methods forward calls to the receiver or raise this object's events.
 */
using System;

namespace Ozeki.VoIP
{
    public class SessionReferManager : IReferManager
    {
        private ILocalReferManager _receiver;
        /// <summary>
        /// Only the most recent request is kept. Accept and reject always answer that one.
        /// </summary>
        private BaseTransferArgs _lastSentTransferArgs;
        private object _sync;

        public SessionReferManager(ILocalReferManager receiver)
        {
            _receiver = receiver;
            _sync = new object();
        }

        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        public event EventHandler<TransferResponseArgs> TransferResponseReceived;

        public event EventHandler<BlindTransferArgs> BlindTransferRequested;

        public event EventHandler<AttendedTransferArgs> AttendedTransferRequested;

        public bool SendBlindTransfer(BlindTransferArgs args)
        {
            _receiver.OnBlindTransferRequested(args);
            return true;
        }

        public bool SendAttendedTransfer(AttendedTransferArgs args)
        {
            _receiver.OnAttendedTransferRequested(args);
            return true;
        }

        public void NotifyTransferStateChanged(TransferStateChangedEventArgs e)
        {
            _receiver.OnTransferStateChanged(e);
        }

        public void RejectTransfer(int statusCode = 403)
        {
            TransferResponseArgs args;
            lock(_sync)
            {
                // Before any transfer request has been seen, there is nothing to answer, so this
                // does nothing.
                if(_lastSentTransferArgs == null)
                {
                    return;
                }
                args = TransferResponseArgs.CreateFromStatusCode(null, statusCode, 200);
                args.CallID = _lastSentTransferArgs.CallID;
                args.CSeq = _lastSentTransferArgs.CSeq;
            }
            // The receiver is called outside the lock.
            _receiver.OnResponseReceived(args);
        }

        public void AcceptTransfer(string owner, int expires = 200)
        {
            TransferResponseArgs args;
            lock (_sync)
            {
                if (_lastSentTransferArgs == null)
                {
                    return;
                }
                // The accept response uses status 202 and the caller's expires value.
                args = TransferResponseArgs.CreateFromStatusCode(owner, 202, expires);
                args.CallID = _lastSentTransferArgs.CallID;
                args.CSeq = _lastSentTransferArgs.CSeq;
            }
            _receiver.OnResponseReceived(args);
        }

        public void SendTransferResponse(TransferResponseArgs e)
        {
            // The response is passed through unchanged. Its CallID and CSeq must already match a
            // sent request for the receiver to find the task.
            _receiver.OnResponseReceived(e);
        }

        public void OnRequestReceived(ReferRequestArgs args)
        {

        }

        public void OnResponseReceived(TransferResponseArgs args)
        {
            TransferResponseReceived?.Invoke(this, args);
        }

        public void OnTransferStateChanged(TransferStateChangedEventArgs args)
        {
            TransferStateChanged?.Invoke(this, args);
        }

        public void OnBlindTransferRequested(BlindTransferArgs args)
        {
            lock (_sync)
            {
                _lastSentTransferArgs = args;
            }
            BlindTransferRequested?.Invoke(this, args);
        }

        public void OnAttendedTransferRequested(AttendedTransferArgs args)
        {
            lock (_sync)
            {
                _lastSentTransferArgs = args;
            }
            AttendedTransferRequested?.Invoke(this, args);
        }
    }
}
