/*
 * Tracks which SIP transports are still referenced by open transactions, registrations, dialogs or
 * direct-IP entries, and asks the transport layer to remove a transport once none refer to it.
 * Transaction and dialog references arrive through container events subscribed in the constructor,
 * while registration and direct-IP references are added and removed by callers. Each dropped
 * reference goes through TryRemove, which checks every collection in IsRemoveable and lets only
 * UDP transports through. UDP dialogs also get their transport created and connected when added or
 * when their remote transport changes. A shared lock guards the transaction counter and the add
 * and remove paths.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class ServerTransportRemover : IServerTransportRemover, IContainerChecker
    {
        #region Private Fields

        private ISIPTransportLayer _sipTransportLayer;
        private ITransactionContainer _transactionContainer;
        private IDialogContainer _dialogContainer;

        private ConcurrentDictionary<string, TransportInfo> _registerTransports;
        private ConcurrentDictionary<DialogID, TransportInfo> _inviteTransports;
        private ConcurrentDictionary<int, TransportInfo> _directIpTransports;
        /// <summary>
        /// Count of live transactions per transport; an entry exists only while its count is above
        /// zero, and IsRemoveable treats any entry as "in use".
        /// </summary>
        private Dictionary<TransportInfo, int> _transactionCounter;

        private object _lockObj;
        /// <summary>
        /// When false, dialog termination and registration or direct-IP removal only drop the
        /// reference, while transaction termination still attempts removal.
        /// </summary>
        private bool _removeImmediately;

        #endregion

        public ServerTransportRemover(DependencyContainer container, bool removeImmediately = true)
        {
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _dialogContainer = container.Resolve<IDialogContainer>();

            _transactionCounter = new Dictionary<TransportInfo, int>();
            _registerTransports = new ConcurrentDictionary<string, TransportInfo>();
            _inviteTransports = new ConcurrentDictionaryEx<DialogID, TransportInfo>();
            _directIpTransports = new ConcurrentDictionary<int, TransportInfo>();

            _lockObj = new object();
            _removeImmediately = removeImmediately;

            // Subscribing here means transactions and dialogs created before construction are
            // never counted.
            _transactionContainer.TransactionAdded += TransactionContainer_TransactionAdded;
            _transactionContainer.TransactionTerminated += TransactionContainer_TransactionTerminated;
            _dialogContainer.DialogAdded += DialogContainer_DialogAdded;
            _dialogContainer.DialogTerminated += DialogContainer_DialogTerminated;
        }

        private void TransactionContainer_TransactionAdded(object sender, GenericEventArgs<AbstractTransaction> e)
        {
            var transportInfo = e.Item.RequestMessage.TransportInfo;

            lock (_lockObj)
            {
                // The first transaction on a transport starts at 1; two transactions on the same
                // transport give 2, so removal is attempted only after both terminate.
                if (!_transactionCounter.ContainsKey(transportInfo))
                {
                    _transactionCounter.Add(transportInfo, 1);
                    return;
                }

                _transactionCounter[transportInfo]++;
            }
        }

        private void TransactionContainer_TransactionTerminated(object sender, GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>> e)
        {
            var transportInfo = e.Item.Item1.RequestMessage.TransportInfo;

            lock (_lockObj)
            {
                // Terminations for transports with no counter entry are ignored, so counts never
                // go below zero.
                if (!_transactionCounter.ContainsKey(transportInfo))
                {
                    return;
                }

                _transactionCounter[transportInfo]--;

                if (_transactionCounter[transportInfo] <= 0)
                {
                    // The entry is dropped before TryRemove so IsRemoveable no longer sees this
                    // transport as held by a transaction; the nested lock in IsRemoveable is
                    // re-entered on the same thread.
                    _transactionCounter.Remove(transportInfo);
                    TryRemove(transportInfo);
                }
            }
        }

        private void DialogContainer_DialogAdded(object sender, GenericEventArgs<ISIPDialog> e)
        {
            // TryUpdate replaces the dialog's stored transport only if it still equals the old
            // one, so a mismatch leaves the entry unchanged; the old transport is not removed
            // here.
            e.Item.RemoteTransportChanged += ((sender2, e2) =>
                {
                    lock (_lockObj)
                    {
                        _inviteTransports.TryUpdate(e.Item.DialogID, e2.NewTransportInfo, e2.OldTransportInfo);
                        if(e2.NewTransportInfo.Protocol == TransportType.Udp)
                        {
                            _sipTransportLayer.CreateAndConnectTransport(e2.NewTransportInfo);
                        }
                    }
                }
            );

            var transportInfo = e.Item.GetTransportInfo(null);
            // TryAdd keeps the first transport if the dialog ID is already tracked.
            _inviteTransports.TryAdd(e.Item.DialogID, transportInfo);
            if(transportInfo.Protocol == TransportType.Udp)
            {
                _sipTransportLayer.CreateAndConnectTransport(transportInfo);
            }
        }

        private void DialogContainer_DialogTerminated(object sender, DialogTerminatedArgs e)
        {
            TransportInfo transportInfo;
            // For an untracked dialog transportInfo stays null, and IsRemoveable then returns
            // false.
            _inviteTransports.TryRemove(e.Dialog.DialogID, out transportInfo);

            if (_removeImmediately)
            {
                TryRemove(transportInfo);
            }
        }

        /// <summary>
        /// Only UDP transports with no open transaction, registration, direct-IP or dialog reference may be removed.
        /// </summary>
        private bool IsRemoveable(TransportInfo transportInfo)
        {
            if(transportInfo == null){
                return false;
            }

            lock (_lockObj)
            {
                if (_transactionCounter.ContainsKey(transportInfo))
                {
                    return false;
                }
            }

            // Registration and dialog checks use TransportInfo equality.
            if (_registerTransports.Values.Contains(transportInfo))
            {
                return false;
            }

            // Direct-IP entries match only on local address text, local port and protocol, so they
            // protect any transport sharing that local endpoint and protocol even when other
            // fields differ.
            if (_directIpTransports.Values.Any(x => x.LocalEndPoint.Address.ToString() == transportInfo.LocalEndPoint.Address.ToString() && x.LocalEndPoint.Port == transportInfo.LocalEndPoint.Port && x.Protocol == transportInfo.Protocol))
            {
                return false;
            }

            if(_inviteTransports.Values.Contains(transportInfo))
            {
                return false;
            }

            // Non-UDP transports are never removed by this class, whatever their references.
            if(transportInfo.Protocol != TransportType.Udp)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Replaces the transaction, registration and dialog collections under the lock; direct-IP
        /// entries and event subscriptions are kept.
        /// </summary>
        public void Reset()
        {
            lock (_lockObj)
            {
                _transactionCounter = new Dictionary<TransportInfo, int>();
                _registerTransports = new ConcurrentDictionary<string, TransportInfo>();
                _inviteTransports = new ConcurrentDictionary<DialogID, TransportInfo>();
            }
        }

        private void TryRemove(TransportInfo transportInfo)
        {
            if (!IsRemoveable(transportInfo))
            {
                return;
            }

            // Reached only when IsRemoveable found no reference in any collection and the protocol
            // is UDP.
            _sipTransportLayer.RemoveTransport(transportInfo);
        }

        public void AddRegisterTransportInfo(string id, TransportInfo transportInfo)
        {
            lock (_lockObj)
            {
                // An id that is already present keeps its first transport.
                _registerTransports.TryAdd(id, transportInfo);
            }
        }

        public void RemoveRegisterTransportInfo(string id)
        {
            lock (_lockObj)
            {
                TransportInfo transportInfo;
                // Removal is attempted only when the id was actually present.
                if (_registerTransports.TryRemove(id, out transportInfo))
                {
                    if (_removeImmediately)
                    {
                        TryRemove(transportInfo);
                    }
                }
            }
        }

        public void AddDirectIpTransportInfo(int id, TransportInfo transportInfo)
        {
            lock (_lockObj)
            {
                // An id that is already present keeps its first transport.
                _directIpTransports.TryAdd(id, transportInfo);
            }
        }

        public void RemoveDirectIpTransportInfo(int id)
        {
            lock (_lockObj)
            {
                TransportInfo transportInfo;
                // Removal is attempted only when the id was actually present.
                if (_directIpTransports.TryRemove(id, out transportInfo))
                {
                    if (_removeImmediately)
                    {
                        TryRemove(transportInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when all four collections are empty; transports still open in the
        /// transport layer are not checked.
        /// </summary>
        public bool IsCleared()
        {
            if(_inviteTransports.Count > 0)
            {
                return false;
            }

            if(_registerTransports.Count > 0)
            {
                return false;
            }

            if(_transactionCounter.Count > 0)
            {
                return false;
            }

            if(_directIpTransports.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
