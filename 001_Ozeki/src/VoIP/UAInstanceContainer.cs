/*
 * Finds the user agent instance that a SIP message belongs to. Client instances are stored by
 * unique ID and found by asking each one whether it recognizes a request. Server-side instances
 * are stored by SIPClientID and found by exact key, or else by matching local endpoint, remote
 * endpoint and user name. A separate map ties transaction IDs to the object that sent the request,
 * so responses and transaction events can be routed back without recognition. UserAgentInstance is
 * the base for instances, giving each one its own dependency container for managers, a CSeq
 * counter and a Closed event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class UACContainer
    {
        public IEnumerable<IUserAgentInstance> Clients
        {
            // ConcurrentDictionary.Values returns a copy taken at the time of the call, so later
            // additions or removals do not appear in an enumeration already in progress.
            get { return _clients.Values; }
        }

        public UACContainer()
        {
            _clients = new ConcurrentDictionary<string, IUserAgentInstance>();
            _sync = new object();
        }

        /// <summary>
        /// Returns the first client whose Recognize accepts the request. Dictionary order is not
        /// defined, so if two clients recognize the same request, either may be returned.
        /// </summary>
        internal IUserAgentInstance Get(Request req)
        {
            IUserAgentInstance ret = null;
            foreach (IUserAgentInstance client in _clients.Values)
            {
                if (client.Recognize(req))
                {
                    ret = client;
                    break;
                }
            }

            return ret;
        }

        public bool Add(IUserAgentInstance client)
        {
            lock (_sync)
            {
                // Keyed on the unique ID, so adding a second instance with the same ID fails and
                // the first one is kept.
                return _clients.TryAdd(client.InstanceInfo.UniqueID, client);
            }
        }

        public bool Remove(IUserAgentInstance client)
        {
            lock (_sync)
            {
                // Removes whatever instance is stored under the same unique ID, which need not be
                // this object.
                return _clients.TryRemove(client.InstanceInfo.UniqueID, out client);
            }
        }

        private ConcurrentDictionary<string, IUserAgentInstance> _clients;
        private object _sync;
    }

    public class UAInstanceContainer
    {
        /// <summary>
        /// Only client instances are exposed here; server-side instances are not included.
        /// </summary>
        public IEnumerable<IUserAgentInstance> Clients
        {
            get { return _uacContainer.Clients; }
        }

        public UAInstanceContainer()
        {
            _uacContainer = new UACContainer();
            _uasContainer = new UASContainer();
            _transactions = new ConcurrentDictionary<TransactionID, object>();
        }

        // registration: we want to find UAI
        public IUserAgentInstance Get(Request req)
        {
            // Client instances take precedence, so a request that a client recognizes never
            // reaches the server-side lookup.
            IUserAgentInstance ret = GetClient(req);
            if (ret == null)
            {
                ret = GetUAS(req);
            }

            return ret;
        }

        public IUserAgentInstance GetClient(Request req)
        {
            return _uacContainer.Get(req);
        }

        public bool AddClient(IUserAgentInstance client)
        {
            return _uacContainer.Add(client);
        }

        public bool RemoveClient(IUserAgentInstance client)
        {
            return _uacContainer.Remove(client);
        }

        public bool AddUAS(SIPClientID cid, IUserAgentInstance userAgent)
        {
            return _uasContainer.Add(cid, userAgent);
        }

        public IUserAgentInstance GetUAS(Request req)
        {
            return _uasContainer.Get(req);
        }

        public bool RemoveUAS(SIPClientID sipClientID)
        {
            return _uasContainer.Remove(sipClientID);
        }

        /// <summary>
        /// Values are typed as object so the map can hold any kind of sender. TryAdd fails, keeping
        /// the earlier object, when the transaction ID is already mapped.
        /// </summary>
        public bool AddByTransaction<T>(Request msgReq, T obj) where T : class
        {
            TransactionID id = TransactionID.GetTransactionID(msgReq);
            return _transactions.TryAdd(id, obj);
        }

        public T GetByTransaction<T>(SIPMessage msg) where T : class
        {
            TransactionID id = TransactionID.GetTransactionID(msg);
            return GetByTransaction<T>(id);
        }

        public IUserAgentInstance GetByTransaction(SIPMessage msg)
        {
            TransactionID id = TransactionID.GetTransactionID(msg);
            return GetByTransaction<IUserAgentInstance>(id);
        }

        /// <summary>
        /// An unknown ID leaves value null, and "as T" turns both that case and a type mismatch
        /// into null.
        /// </summary>
        public T GetByTransaction<T>(TransactionID transID) where T : class
        {
            object value;
            _transactions.TryGetValue(transID, out value);
            return value as T;
        }

        /// <summary>
        /// Moves the mapping from the first request's transaction to the authenticated re-send's
        /// transaction, so the new response still finds its instance. Returns false when the old ID
        /// had no mapping, or when the new ID is already taken; in that second case the old mapping
        /// has already been removed.
        /// </summary>
        internal bool ReplaceByTransaction(Request oldReq, Request authedRequest)
        {
            TransactionID id = TransactionID.GetTransactionID(oldReq);
            object uaInstance;
            _transactions.TryRemove(id, out uaInstance);
            if (uaInstance == null)
            {
                return false;
            }

            TransactionID newID = TransactionID.GetTransactionID(authedRequest);
            bool success = _transactions.TryAdd(newID, uaInstance);
            return success;
        }

        /// <summary>
        /// UserAgentLayer calls this when a transaction terminates.
        /// </summary>
        public bool RemoveByTransaction(TransactionID transID)
        {
            object old;
            bool success = _transactions.TryRemove(transID, out old);
            return success;
        }

        private ConcurrentDictionary<TransactionID, object> _transactions;
        private UACContainer _uacContainer;
        private UASContainer _uasContainer;
    }

    internal class UASContainer
    {
        public UASContainer()
        {
            _clients = new ConcurrentDictionary<SIPClientID, IUserAgentInstance>();
        }



        /// <summary>
        /// The exact SIPClientID built from the request is tried first. The loop then accepts a
        /// stored entry whose local endpoint, remote endpoint and user name all match, so other
        /// parts of the key may differ. The first such entry, in undefined dictionary order, is
        /// returned, or null if none matches.
        /// </summary>
        internal IUserAgentInstance Get(Request req)
        {

            SIPClientID cid = SIPClientID.FromRequestUAS(req, true);
            IUserAgentInstance uaInstance = Get(cid);
            if (uaInstance != null)
            {
                return uaInstance;
            }
            foreach (KeyValuePair<SIPClientID, IUserAgentInstance> kvp in _clients)
            {
                if (!kvp.Key.TransportInfo.LocalEndPoint.Equals(cid.TransportInfo.LocalEndPoint))
                {
                    continue;
                }

                if (!kvp.Key.TransportInfo.RemoteEndPoint.Equals(cid.TransportInfo.RemoteEndPoint))
                {
                    continue;
                }

                if (kvp.Key.Identity.UserName != cid.Identity.UserName)
                {
                    continue;
                }

                return kvp.Value;
            }

            return null;
        }

        public bool Add(SIPClientID info, IUserAgentInstance userAgent)
        {
            return _clients.TryAdd(info, userAgent);
        }

        public bool Remove(SIPClientID cid)
        {
            IUserAgentInstance removedClient;
            return _clients.TryRemove(cid, out removedClient);
        }

        private IUserAgentInstance Get(SIPClientID cid)
        {
            IUserAgentInstance ret;
            _clients.TryGetValue(cid, out ret);
            return ret;
        }

        private ConcurrentDictionary<SIPClientID, IUserAgentInstance> _clients;
    }

    public abstract class UserAgentInstance : IUserAgentInstance, ISIPClientCommon
    {
        /// <summary>
        /// Each instance gets its own DependencyContainer. Managers such as IRegisterReceiver or
        /// IOptionsReceiver have to be present in OwnContainer for RegisterUAC and OptionsUAS to
        /// find them. The logger name includes the instance's identity.
        /// </summary>
        protected UserAgentInstance(SIPUAInstanceInfo instanceInfo, ISIPConfiguration config)
        {
            InstanceInfo = instanceInfo;
            CSequencer = new CSequencer(0);
            BaseConfig = config;
            OutboundCallHeaderMapper = new OutboundCallHeaderMapper(config);
            InboundCallHeaderMapper = new InboundCallHeaderMapper(instanceInfo.Identity.UserName, config);
            OwnContainer = new Ozeki.Common.DependencyContainer();
            Logger = Ozeki.Common.LogManager.GetLogger(string.Format("SIP.SIPClient.{0}", instanceInfo.Identity));
        }

        public SIPUAInstanceInfo InstanceInfo { get; private set; }
        public OutboundCallHeaderMapper OutboundCallHeaderMapper { get; protected set; }
        public InboundCallHeaderMapper InboundCallHeaderMapper { get; protected set; }
        public ISIPConfiguration BaseConfig { get; private set; }

        protected Ozeki.Common.DependencyContainer OwnContainer { get; private set; }

        public abstract bool Recognize(Request req);

        /// <summary>
        /// Any exception from Resolve becomes null, which callers such as RegisterUAC and
        /// OptionsUAS treat as having no manager.
        /// </summary>
        public T GetManager<T>() where T : class
        {
            try
            {
                return OwnContainer.Resolve<T>();
            }
            catch (Exception)
            {
                return default (T);
            }
        }

        public Ozeki.Common.ILog Logger { get; set; }
        protected CSequencer CSequencer { get; private set; }

        public int GetNextCSeq()
        {
            return CSequencer.GetNextCSeq();
        }

        /// <summary>
        /// The base implementation only raises Closed; it does not remove the instance from any
        /// container.
        /// </summary>
        public virtual void Close()
        {
            var handler = Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public abstract SIPAddress GetRequestURI(InternalDialInfo dialInfo);

        public event EventHandler Closed;
    }
}
