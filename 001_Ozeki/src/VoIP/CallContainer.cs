/*
 * Tracks SIP calls in two concurrent maps: pending calls keyed by a PendingDialogID before a
 * dialog exists, and active calls keyed by DialogID once it does. A call is usually added as
 * pending, then MoveToActiveCall or CopyToActiveCall looks it up and adds it to the active map,
 * raising ActiveCallAdded; neither step removes the pending entry, so callers remove it
 * separately. Each stored call also carries the id it was stored under, which the remove-by-call
 * overloads read back.
 */
using System;
using System.Collections.Concurrent;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class CallContainer<T> : IContainerChecker, ICallContainerChecker
        where T : class, ICallIdentifier
    {
        public ConcurrentDictionaryEx<DialogID, T> ActiveCalls { get; private set; }
        protected ConcurrentDictionary<PendingDialogID, T> PendingCalls { get; private set; }

        public event EventHandler<GenericEventArgs<DialogID>> ActiveCallAdded;

        public event EventHandler<GenericEventArgs<DialogID>> ActiveCallRemoved;

        public CallContainer()
        {
            PendingCalls = new ConcurrentDictionary<PendingDialogID, T>();
            ActiveCalls = new ConcurrentDictionaryEx<DialogID, T>();


        }

        public void AddPendingCall(PendingDialogID id, T call)
        {
            // The id is written onto the call even when TryAdd finds the key already taken and
            // keeps the earlier call.
            call.PendingDialogID = id;
            PendingCalls.TryAdd(id, call);
        }

        public T MoveToActiveCall(DialogID activeCallID)
        {
            // The active id is tried first as a UAC-side pending id, then as a UAS-side one, so a
            // call found under either form is promoted.
            var pendingID = activeCallID.AsUACPendingDialogID();
            T pc;
            if (!PendingCalls.TryGetValue(pendingID, out pc))
            {
                pendingID = activeCallID.AsUASPendingDialogID();
                PendingCalls.TryGetValue(pendingID, out pc);
            }

            if (pc != null)
            {
                AddActiveCall(activeCallID, pc);
                return pc;
            }

            return null;
        }

        public bool AddActiveCall(DialogID dialogID, T call)
        {
            // When the dialog id is already active this returns false and raises no event, though
            // the call's DialogID has still been overwritten.
            call.DialogID = dialogID;
            if (ActiveCalls.TryAdd(dialogID, call))
            {
                OnActiveCallAdded(dialogID);
                return true;
            }

            return false;
        }

        public bool RemoveActiveCall(T call)
        {
            // A call that never became active has no DialogID and is reported as not removed.
            if (call.DialogID == null) return false;
            return RemoveActiveCall(call.DialogID);
        }

        public bool RemoveActiveCall(DialogID dialogID)
        {
            if (dialogID == null)
            {
                return false;
            }

            var val = ActiveCalls.TryRemove(dialogID);
            if (val)
            {
                OnActiveCallRemoved(dialogID);
            }
            return val;
        }

        public bool RemovePendingCall(PendingDialogID pendingCallID)
        {
            T res;
            return PendingCalls.TryRemove(pendingCallID, out res);
        }

        public bool ContainsKey(DialogID activeCallID)
        {
            return ActiveCalls.ContainsKey(activeCallID);
        }

        
        public bool ContainsKey(PendingDialogID pendingCallID)
        {
            return PendingCalls.ContainsKey(pendingCallID);
        }

        public T TryGetActiveCall(DialogID activeCallID)
        {
            T res;
            ActiveCalls.TryGetValue(activeCallID, out res);
            return res;
        }


        public T TryGetActiveCall(SIPMessage msg)
        {

            T res;
            // A message can match a dialog seen from either side, so the UAC-calculated id is
            // tried before the UAS-calculated one.
            var dialogID = DialogID.UACCalculateFromSIPMessage(msg);
            if (dialogID != null)
            {
                res = TryGetActiveCall(dialogID);
                if (res != null)
                {
                    return res;
                }
            }


            dialogID = DialogID.UASCalculateFromSIPMessage(msg);
            if (dialogID != null)
            {
                res = TryGetActiveCall(dialogID);
                if (res != null)
                {
                    return res;
                }
            }

            return null;
        }

        public T TryGetPendingCall(PendingDialogID pendingCallID)
        {
            T res;
            PendingCalls.TryGetValue(pendingCallID, out res);
            return res;
        }

        public bool CopyToActiveCall(PendingDialogID pDialogID, DialogID dialogID)
        {

            T res;
            PendingCalls.TryGetValue(pDialogID, out res);
            if (res == null)
            {
                return false;
            }


            return AddActiveCall(dialogID, res);
        }

        public bool RemovePendingCall(T call)
        {
            if (call.PendingDialogID == null) return false;
            return RemovePendingCall(call.PendingDialogID);
        }

        /// <summary>
        /// A call promoted without removing its pending entry is counted once in each map.
        /// </summary>
        public int Count => ActiveCalls.Count + PendingCalls.Count;

        public void Clear()
        {
            // Replacing the maps drops every call without raising ActiveCallRemoved.
            ActiveCalls = new ConcurrentDictionaryEx<DialogID, T>();
            PendingCalls = new ConcurrentDictionary<PendingDialogID, T>();

        }



        private void OnActiveCallAdded(DialogID dialogID)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invoke.
            var handler = ActiveCallAdded;
            handler?.Invoke(this,new GenericEventArgs<DialogID>(dialogID));
        }

        private void OnActiveCallRemoved(DialogID dialogID)
        {
            var handler = ActiveCallRemoved;
            handler?.Invoke(this, new GenericEventArgs<DialogID>(dialogID));
        }



        public bool IsCleared()
        {
            if (PendingCalls.Count > 0)
            {
                return false;
            }

            if (ActiveCalls.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
