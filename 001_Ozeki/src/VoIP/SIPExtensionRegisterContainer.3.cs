using System.Collections.Generic;
using Ozeki.Network;
using System.Linq;

namespace Ozeki.VoIP
{
    public class SIPExtensionRegisterContainer : ISIPExtensionRegisterContainer, IBindingsContainer
    {
        /// <summary>
        /// Two indexes are kept in step under _sync: client ID to extension, and remote transport
        /// to every extension behind it.
        /// </summary>
        private Dictionary<SIPClientID, ISIPExtension> _extensions;
        private Dictionary<TransportInfo, List<ISIPExtension>> _extensionsByEndpoint;
        private object _sync;

        public SIPExtensionRegisterContainer()
        {
            _extensions = new Dictionary<SIPClientID, ISIPExtension>();
            _extensionsByEndpoint = new Dictionary<TransportInfo, List<ISIPExtension>>();
            _sync = new object();
        }

        /// <summary>
        /// Add an ISIPExtension object.
        /// </summary>
        /// <param name="key">KeyID to get the extensions.</param>
        /// <param name="client">ISIPExtension object.</param>
        public bool TryAddExtension(SIPClientID key, ISIPExtension client)
        {
            lock (_sync)
            {
                if (_extensions.ContainsKey(key))
                {
                    return false;
                }

                _extensions.Add(key, client);
                AddExtensionByRemoteEndpoint(key.TransportInfo, client);

                return true;
            }
        }
        /// <summary>
        /// Try to remove an SIPExtension from the container, by its key.
        /// </summary>
        /// <param name="key">SIPClientID key of the extension.</param>
        /// <returns>Return if the removeal was succesfull or not.</returns>
        public bool TryRemoveExtension(SIPClientID key)
        {
            lock (_sync)
            {
                if (!_extensions.ContainsKey(key))
                {
                    return false;
                }

                var client = _extensions[key];

                var success = _extensions.Remove(key);
                if (success)
                {
                    RemoveExtensionByRemoteEndpoint(key.TransportInfo, client);
                }

                return success;
            }
        }

        /// <summary>
        /// Check if the container containes a given key.
        /// </summary>
        /// <returns>Return true if the list contains the given key, false otherwise.</returns>
        public bool Contains(SIPClientID key)
        {
            lock (_sync)
            {
                return _extensions.ContainsKey(key);
            } 
        }

        /// <summary>
        /// Return the SIPExtension by the given key. Return null is there is no object with that given key.
        /// </summary>
        public ISIPExtension GetExtension(TransportInfo transportInfo)
        {
            lock (_sync)
            {
                return GetExtensionByRemoteEndPoint(transportInfo);
            }
        }        
        
        /// <summary>
        /// Return the SIPExtension by the incoming SIPClientID object. Return null if the given key does not exist in the container.
        /// </summary>
        /// <param name="key">SIPClient object that contains the incoming transport,identity and auth datas</param>
        /// <param name="tryRemoteFirst">Search for the Extension by using the incoming SIPClientId's Transport object.</param>
        public ISIPExtension GetExtension(SIPClientID key, bool tryRemoteFirst = true)
        {
            lock (_sync)
            {
                ISIPExtension client;

                if (tryRemoteFirst)
                {
                    client = GetExtensionByRemoteEndPoint(key.TransportInfo);
                    if (client != null)
                    {
                        return client;
                    }
                }


                // Falls back to the exact client-ID key when the endpoint lookup finds nothing or
                // is skipped.
                _extensions.TryGetValue(key, out client);

                return client;
            }
        }

        /// <summary>
        /// Get all the SIPExtension objects from the container.
        /// </summary>
        public ICollection<ISIPExtension> GetAllExtensions()
        {
            lock (_sync)
            {
                return _extensions.Values.ToList();
            }
        }

        public IEnumerable<ISIPExtension> GetExtensions(SIPAddress user)
        {
            lock (_sync)
            {
                List<ISIPExtension> list = new List<ISIPExtension>();
                foreach (var item in _extensions)
                {
                    ISIPExtension client = item.Value;
                    SIPAddress identity = client.InstanceInfo.Identity;

                    if (user.Equals(identity))
                    {
                        list.Add(client);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// When the endpoint is known, the live list from the index is returned rather than a copy.
        /// </summary>
        public IEnumerable<ISIPExtension> GetExtensions(TransportInfo transportInfo)
        {
            lock (_sync)
            {
                List<ISIPExtension> extensions;

                _extensionsByEndpoint.TryGetValue(transportInfo, out extensions);
                if (extensions == null)
                {
                    extensions = new List<ISIPExtension>();
                }

                return extensions.ToList();
            }
        }

        /// <summary>
        /// Caller must hold _sync.
        /// </summary>
        private bool AddExtensionByRemoteEndpoint(TransportInfo transportInfo, ISIPExtension client)
        {
            if (_extensionsByEndpoint.ContainsKey(transportInfo))
            {
                _extensionsByEndpoint[transportInfo].Add(client);
            }
            else
            {
                var list = new List<ISIPExtension>() { client };

                _extensionsByEndpoint.Add(transportInfo, list);
            }

            return true;
        }

        private ISIPExtension GetExtensionByRemoteEndPoint(TransportInfo transportInfo)
        {
            if (!_extensionsByEndpoint.ContainsKey(transportInfo))
            {
                return null;
            }

            // Several extensions behind one endpoint make it ambiguous, so null is returned and
            // callers fall back to other keys.
            if(_extensionsByEndpoint[transportInfo].Count > 1)
            {
                return null;
            }

            return _extensionsByEndpoint[transportInfo].FirstOrDefault();
        }

        private bool RemoveExtensionByRemoteEndpoint(TransportInfo transportInfo, ISIPExtension client)
        {
            if (!_extensionsByEndpoint.ContainsKey(transportInfo))
            {
                return false;
            }

            bool success = _extensionsByEndpoint[transportInfo].Remove(client);

            // Empty lists are removed so ContainsKey means at least one extension is present.
            if (_extensionsByEndpoint[transportInfo].Count == 0)
            {
                _extensionsByEndpoint.Remove(transportInfo);
            }

            return success;
        }


        public int GetBindingsCount(SIPAddress identity)
        {
            lock (_sync)
            {
                return this.GetExtensions(identity).Count();
            }
        }

        public IEnumerable<ISIPExtension> GetBindings(SIPAddress identity)
        {
            return this.GetExtensions(identity).Cast<ISIPExtension>();
        }


        /// <summary>
        /// Replaces both indexes together, so they cannot get out of step.
        /// </summary>
        public void ClearExtensionRegistrations()
        {
            lock (_sync)
            {
                this._extensions = new Dictionary<SIPClientID, ISIPExtension>();
                this._extensionsByEndpoint = new Dictionary<TransportInfo, List<ISIPExtension>>();
            }
        }
    }
}
