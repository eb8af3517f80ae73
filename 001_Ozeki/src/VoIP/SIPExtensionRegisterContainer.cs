/*
 * Stores registered SIP extensions under their client id and keeps a second index that maps each
 * transport to the extensions registered through it. Add and remove update both indexes under the
 * same lock, so the two stay in step. A lookup by transport returns an extension only when exactly
 * one extension uses that transport. A lookup by client id can fall back to the primary
 * dictionary. Methods that return collections hand back new lists, so callers can iterate them
 * while the container changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPExtensionRegisterContainer : ISIPExtensionRegisterContainer, IBindingsContainer
    {
        #region Private fields

        //Primary data storage, based on the unique client id
        Dictionary<SIPClientID, ISIPExtension> _extensions;

        //Support dictionary for search client by remote endpoint
        Dictionary<TransportInfo, List<ISIPExtension>> _extensionsByEndpoint;

        /// <summary>
        /// Guards both dictionaries. The private helpers below do not lock and rely on their
        /// callers already holding it.
        /// </summary>
        object _sync;

        #endregion

        #region Constructor

        public SIPExtensionRegisterContainer()
        {
            _extensions = new Dictionary<SIPClientID, ISIPExtension>();
            _extensionsByEndpoint = new Dictionary<TransportInfo, List<ISIPExtension>>();
            _sync = new object();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A key that is already present returns false and leaves both indexes untouched. Otherwise
        /// the extension goes into the primary dictionary and is appended to its transport's list.
        /// </summary>
        public bool TryAddExtension(SIPClientID key, ISIPExtension client)
        {
            lock (_sync)
            {
                if (_extensions.ContainsKey(key))
                    return false;

                _extensions.Add(key, client);
                AddExtensionByRemoteEndpoint(key.TransportInfo, client);
                return true;
            }
        }

        /// <summary>
        /// The extension stored under the key is also removed from its transport's list. A
        /// transport whose list becomes empty is dropped from the index.
        /// </summary>
        public bool TryRemoveExtension(SIPClientID key)
        {
            lock (_sync)
            {
                if (_extensions.ContainsKey(key) == false)
                    return false;

                var removedClient = _extensions[key];
                bool success = _extensions.Remove(key);
                if (success)
                    RemoveExtensionByRemoteEndpoint(key.TransportInfo, removedClient);
                return success;
            }
        }
        #endregion

        #region ISIPExtensionContainer impemantation

        public bool Contains(SIPClientID key)
        {
            lock (_sync)
            {
                return _extensions.ContainsKey(key);
            }
        }

        /// <summary>
        /// Gets the SIP client extension given by the remote end point
        /// </summary>
        /// <param name="transportInfo">Transport information of the remote end point</param>
        /// <returns>Retruns the SIP client extension or null if not found</returns>
        public ISIPExtension GetExtension(TransportInfo transportInfo)
        {
            lock (_sync)
            {
                return GetExtensionByRemoteEndPoint(transportInfo);
            }
        }

        /// <summary>
        /// With tryRemoteFirst, the transport index is checked first. It wins whenever exactly one
        /// extension uses the key's transport, even if that extension was stored under a different
        /// key. Otherwise the key is looked up directly, and null is returned if it is absent.
        /// </summary>
        public ISIPExtension GetExtension(SIPClientID key, bool tryRemoteFirst = true)
        {
            lock (_sync)
            {
                ISIPExtension result;
                if (tryRemoteFirst)
                {
                    result = GetExtensionByRemoteEndPoint(key.TransportInfo);
                    if (result != null) return result;
                }

                _extensions.TryGetValue(key, out result);

                return result;
            }
        }

        public System.Collections.Generic.ICollection<ISIPExtension> GetAllExtensions()
        {
            lock (_sync)
            {
                return _extensions.Values.ToList();
            }
        }

        /// <summary>
        /// Linear scan that compares user with every extension's identity. An identity registered
        /// through several transports yields one entry for each registration.
        /// </summary>
        public IEnumerable<ISIPExtension> GetExtensions(SIPAddress user)
        {
            lock (_sync)
            {
                List<ISIPExtension> result = new List<ISIPExtension>();
                foreach (var item in _extensions)
                {
                    var ext = item.Value;
                    var extIdentity = ext.InstanceInfo.Identity;
                    if (user.Equals(extIdentity))
                    {
                        result.Add(ext);
                    }
                }

                return result;
            }
        }

        public IEnumerable<ISIPExtension> GetExtensions(TransportInfo transportInfo)
        {
            lock (_sync)
            {
                List<ISIPExtension> extensions;
                _extensionsByEndpoint.TryGetValue(transportInfo, out extensions);

                // An unknown transport yields a new empty list. A found list is returned as a
                // copy, so callers can iterate while the container changes.
                if (extensions == null)
                    extensions = new List<ISIPExtension>();

                return extensions.ToList();
            }
        }

        #endregion

        #region Private support methods

        /// <summary>
        /// Several extensions on one transport share a single list. The method returns true on both
        /// paths.
        /// </summary>
        bool AddExtensionByRemoteEndpoint(TransportInfo transportInfo, ISIPExtension client)
        {
            if (_extensionsByEndpoint.ContainsKey(transportInfo))
            {
                _extensionsByEndpoint[transportInfo].Add(client);
            }
            else
            {
                List<ISIPExtension> list = new List<ISIPExtension> { client };
                _extensionsByEndpoint.Add(transportInfo, list);
            }
            return true;
        }

        ISIPExtension GetExtensionByRemoteEndPoint(TransportInfo transportInfo)
        {
            if (_extensionsByEndpoint.ContainsKey(transportInfo) == false)
                return null;

            // With two or more extensions on the same transport, the match is ambiguous, so null
            // is returned instead of picking one.
            if (_extensionsByEndpoint[transportInfo].Count > 1)
                return null;

            return _extensionsByEndpoint[transportInfo].FirstOrDefault();
        }

        bool RemoveExtensionByRemoteEndpoint(TransportInfo transportInfo, ISIPExtension client)
        {
            if (_extensionsByEndpoint.ContainsKey(transportInfo) == false)
                return false;

            var success = _extensionsByEndpoint[transportInfo].Remove(client);
            // Checked even when Remove failed, so an empty list is never left in the index.
            if (_extensionsByEndpoint[transportInfo].Count == 0)
                _extensionsByEndpoint.Remove(transportInfo);

            return success;
        }

        #endregion

        #region IBindingsContainer members

        public int GetBindingsCount(SIPAddress identity)
        {
            lock (_sync)
            {
                // GetExtensions takes the same lock again, which works because Monitor locks are
                // reentrant for the owning thread.
                return GetExtensions(identity).Count();
            }
        }

        public IEnumerable<ISIPExtension> GetBindings(SIPAddress identity)
        {
            return GetExtensions(identity).Cast<ISIPExtension>();
        }

        #endregion

        public void ClearExtensionRegistrations()
        {
            lock (_sync)
            {
                // Replaces both dictionaries instead of clearing them. Lists already returned to
                // callers are separate copies and keep their contents.
                _extensions = new Dictionary<SIPClientID, ISIPExtension>();
                _extensionsByEndpoint = new Dictionary<TransportInfo, List<ISIPExtension>>();
            }
        }
    }
}
