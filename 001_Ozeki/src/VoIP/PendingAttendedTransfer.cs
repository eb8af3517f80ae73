/*
 * Waits for both legs of an attended transfer, the transferor and the transferee call sessions, to
 * reach the Transferring state, then raises Ready with true. A TransferFailed state on either leg
 * raises Ready with false instead. The constructor records which legs are already transferring and
 * subscribes to both SessionStateChanged events, and the two handlers share the flags under one
 * lock. OnReady unsubscribes before raising the event so that later state changes are not reported
 * again. Equality is based on the pair of session IDs.
 */
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class PendingAttendedTransfer
    {
        public event EventHandler<GenericEventArgs<bool>> Ready;

        public CallSession TransferorSession
        {
            get;
            private set;
        }

        public CallSession TransfereeSession
        {
            get;
            private set;
        }

        public SessionAttendedTransferEventArgs Transfer
        {
            get;
            private set;
        }

        /// <summary>
        /// Each flag is set when its leg reached Transferring while the other leg had not, and it
        /// is read by the other leg's handler.
        /// </summary>
        bool _transferorStateSet;
        bool _transfereeStateSet;

        /// <summary>
        /// Guards both flags so that the two handlers cannot each miss the other's Transferring
        /// change.
        /// </summary>
        object _sync;

        public PendingAttendedTransfer(CallSession transferorSession,
            CallSession transfereeSession, SessionAttendedTransferEventArgs transferArgs)
        {
            TransferorSession = transferorSession;
            TransfereeSession = transfereeSession;
            Transfer = transferArgs;
            _sync = new object();

            // A leg already in Transferring counts as ready, so only the other leg's change is
            // still needed.
            _transferorStateSet = transferorSession.SessionState == SessionState.Transferring;
            _transfereeStateSet = transfereeSession.SessionState == SessionState.Transferring;
            transfereeSession.SessionStateChanged += transfereeSession_SessionStateChanged;
            transferorSession.SessionStateChanged += transferorSession_SessionStateChanged;            
        }

        void transferorSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock (_sync)
            {
                // If the transferee got there first, both legs are now ready. Otherwise this leg
                // is noted, and the transferee's later change will raise Ready.
                if (e.SessionState == SessionState.Transferring)
                {
                    if (_transfereeStateSet)
                    {
                        OnReady(true);
                    }
                    else
                    {
                        _transferorStateSet = true;
                    }                    
                }

                // A failure ends the wait with false, whatever the other leg has done.
                if (e.SessionState == SessionState.TransferFailed)
                {
                    OnReady(false);
                }
            }
        }

        void transfereeSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock (_sync)
            {
                // Mirrors the transferor handler with the roles of the two legs swapped.
                if (e.SessionState == SessionState.Transferring)
                {
                    if (_transferorStateSet)
                    {
                        OnReady(true);
                    }
                    else
                    {
                        _transfereeStateSet = true;
                    }
                }

                if (e.SessionState == SessionState.TransferFailed)
                {
                    OnReady(false);
                }
            }
        }
        
        private void UnsubscribeFromEvents()
        {
            TransferorSession.SessionStateChanged -= transferorSession_SessionStateChanged;
            TransfereeSession.SessionStateChanged -= transfereeSession_SessionStateChanged;            
        }

        private void OnReady(bool transferStarting)
        {
            // Unsubscribing first stops later state changes on either leg from raising Ready
            // again.
            UnsubscribeFromEvents();
            // Copying the delegate keeps a concurrent unsubscribe from setting it to null between
            // the check and the call.
            var handler = Ready;
            if (handler != null)
            {
                handler(this, new GenericEventArgs<bool>(transferStarting));
            }            
        }

        public override bool Equals(object obj)
        {
            PendingAttendedTransfer other = obj as PendingAttendedTransfer;

            if (other == null)
            {
                return false;
            }

            if (other.TransfereeSession.SessionID != this.TransfereeSession.SessionID)
            {
                return false;
            }

            if (other.TransferorSession.SessionID != this.TransferorSession.SessionID)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Sums the two session ID hashes, so equal pairs of IDs give equal hashes.
            return TransferorSession.SessionID.GetHashCode() + TransfereeSession.SessionID.GetHashCode();
        }
    }
}
