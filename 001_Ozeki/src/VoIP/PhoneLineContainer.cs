/*
 * Keeps a concurrent registry of phone lines, keyed by the unique ID of each line's user agent
 * instance, plus a registry of direct IP transports grouped by local endpoint and protocol. Adding
 * or removing a line raises the matching event only when the dictionary actually changed. Lookup
 * by client ID tries an exact match first, then a partial identity match on the same transport,
 * then any line on that transport. Every transport key has its remote side replaced with loopback
 * port 0, so adding, reading and removing transports all meet on the same key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class PhoneLineContainer : IContainerChecker
    {
        /// <summary>
        /// Keys come from CreateKey, the UA instance's UniqueID, which is also the key
        /// GetPhoneLine(IUserAgentInstance) looks up.
        /// </summary>
        private ConcurrentDictionaryEx<string, AbstractPhoneLine> phoneLines;

        /// <summary>
        /// Values are never changed in place: an update stores a new list, so a list already
        /// returned by GetTransports does not change when transports are added later.
        /// </summary>
        private ConcurrentDictionaryEx<TransportInfo, List<TransportInfo>> directIPTransports;

        public IEnumerable<AbstractPhoneLine> PhoneLines
        {
            get
            {
                return this.phoneLines.Values;
            }
        }

        /// <summary>
        /// Occurs when SIP client is added to the container
        /// </summary>
        public event EventHandler<GenericEventArgs<AbstractPhoneLine>> PhoneLineAdded;

        /// <summary>
        /// Occurs when line is removed from phone line container.
        /// </summary>
        public event EventHandler<GenericEventArgs<AbstractPhoneLine>> PhoneLineRemoved;

        public PhoneLineContainer()
        {
            this.phoneLines = new ConcurrentDictionaryEx<string, AbstractPhoneLine>();
            this.directIPTransports = new ConcurrentDictionaryEx<TransportInfo, List<TransportInfo>>();
        }

        public AbstractPhoneLine GetPhoneLine(IUserAgentInstance uaInstance)
        {
            AbstractPhoneLine phoneLine;
            this.phoneLines.TryGetValue(uaInstance.InstanceInfo.UniqueID, out phoneLine);
            return phoneLine;
        }

        public AbstractPhoneLine GetPhoneLine(SIPClientID clientID)
        {
            AbstractPhoneLine phoneLine = null;

            foreach (KeyValuePair<string, AbstractPhoneLine> kvp in this.phoneLines)
            {
                if (kvp.Value.ClientID.Equals(clientID))
                {
                    phoneLine = kvp.Value;
                    break;
                }
            }

            // With no exact match, an identity whose only parameter is something other than
            // "transport" gets null with no fallback. For example, one parameter with no transport
            // returns null. Zero parameters, or two parameters without transport, still go on to
            // the transport-based passes.
            if(phoneLine == null && clientID.Identity.Parameters.Count != 0)
            {
                string transport = clientID.Identity.GetParam("transport");
                if(clientID.Identity.Parameters.Count == 1 && String.IsNullOrEmpty(transport))
                {
                    return null;
                }
            }

            // Second pass: the line must share the transport and partially match the identity. The
            // first match found while enumerating wins.
            if (phoneLine == null)
            {
                foreach (KeyValuePair<string, AbstractPhoneLine> kvp in this.phoneLines)
                {
                    var id = kvp.Value.ClientID;
                    if (id.TransportInfo.Equals(clientID.TransportInfo))
                    {
                        if (id.Identity.PartiallyEquals(clientID.Identity))
                        {
                            phoneLine = kvp.Value;
                            break;
                        }
                    }
                }
            }

            // Last resort: any line on the same transport, whatever its identity.
            if (phoneLine == null)
            {
                foreach (KeyValuePair<string, AbstractPhoneLine> kvp in this.phoneLines)
                {
                    if (kvp.Value.ClientID.TransportInfo.Equals(clientID.TransportInfo))
                    {
                        phoneLine = kvp.Value;
                        break;
                    }
                }
            }

            return phoneLine;
        }

        /// <summary>
        /// Returns false, and raises no event, when the key is null or a line with the same
        /// UniqueID is already registered.
        /// </summary>
        public bool AddPhoneLine(AbstractPhoneLine line)
        {
            string key = CreateKey(line);
            if (key == null)
            {
                return false;
            }

            if (this.phoneLines.TryAdd(key, line))
            {
                OnPhoneLineAdded(line);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removal goes by key, so whatever line is stored under this line's UniqueID is removed,
        /// while the event reports the line passed in.
        /// </summary>
        public bool RemoveLine(AbstractPhoneLine line)
        {
            string key = CreateKey(line);
            if (key == null)
            {
                return false;
            }

            if (this.phoneLines.TryRemove(key))
            {
                this.OnPhoneLineRemoved(line);
                return true;
            }

            return false;
        }

        private string CreateKey(AbstractPhoneLine line)
        {
            return line.UAInstance.InstanceInfo.UniqueID;
        }

        private void OnPhoneLineAdded(AbstractPhoneLine line)
        {
            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation; OnPhoneLineRemoved does the same.
            var eh = this.PhoneLineAdded;
            if (eh != null)
            {
                eh(this, new GenericEventArgs<AbstractPhoneLine>(line));
            }
        }

        private void OnPhoneLineRemoved(AbstractPhoneLine line)
        {
            var eh = this.PhoneLineRemoved;
            if (eh != null)
            {
                eh(this, new GenericEventArgs<AbstractPhoneLine>(line));
            }
        }

        public void AddDirectIPTransport(TransportInfo transport)
        {
            // Normalizes the remote side so lookups by any connection on this local endpoint land
            // on the same key. Updates replace the stored list with a new copy.
            var key = new TransportInfo(transport.LocalEndPoint, transport.Protocol, new IPEndPoint(IPAddress.Loopback, 0), 0);
            this.directIPTransports.AddOrUpdate(key, new List<TransportInfo> { transport }, (k, l) =>
            {
                // Copying before adding keeps earlier readers' lists unchanged.
                var copy = new List<TransportInfo>(l);
                copy.Add(transport);
                return copy;
            });
        }

        public List<TransportInfo> GetTransports(TransportInfo transportInfo)
        {
            // Uses the same normalization as AddDirectIPTransport, so any connection on this local
            // endpoint and protocol finds the list. A missing key yields a new empty list, never
            // null.
            var key = new TransportInfo(transportInfo.LocalEndPoint, transportInfo.Protocol, new IPEndPoint(IPAddress.Loopback, 0), 0);
            List<TransportInfo> val;

            if (this.directIPTransports.TryGetValue(key, out val))
            {
                return val;
            }

            return new List<TransportInfo>();
        }

        public bool RemoveTransports(TransportInfo transportInfo)
        {
            // Drops the whole list for this local endpoint and protocol, not a single transport.
            var key = new TransportInfo(transportInfo.LocalEndPoint, transportInfo.Protocol, new IPEndPoint(IPAddress.Loopback, 0), 0);
            List<TransportInfo> transports;
            return this.directIPTransports.TryRemove(key, out transports);
        }

        /// <summary>
        /// Counts only phone lines; stored direct IP transports do not affect the result.
        /// </summary>
        public bool IsCleared()
        {
            return this.phoneLines.Count == 0;
        }

        /// <summary>
        /// Builds a new list of lines whose local endpoint and protocol both match. It is empty
        /// when none do.
        /// </summary>
        internal List<AbstractPhoneLine> GetPhoneLines(IPEndPoint localEP, TransportType protocol)
        {
            List<AbstractPhoneLine> phoneLines = new List<AbstractPhoneLine>();
            foreach (var line in this.phoneLines.Values)
            {
                if (line.TransportInfo.LocalEndPoint.Equals(localEP) && line.TransportInfo.Protocol == protocol)
                {
                    phoneLines.Add(line);
                }
            }
            return phoneLines;
        }
    }
}
