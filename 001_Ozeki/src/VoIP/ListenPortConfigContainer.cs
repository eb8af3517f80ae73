/*
 * Keeps two sets of listening ports: ports bound to every local address, stored as port and
 * transport pairs, and ports bound to one address, stored as Endpoint values. Each add or remove
 * method builds a key from its arguments, then checks and changes the list under one shared lock.
 * It returns false rather than adding a duplicate entry or removing a missing one. The two
 * properties hand out the lists without taking the lock.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class ListenPortConfigContainer
    {
        /// <summary>
        /// Entries are keyed by port and transport only, and List.Contains finds duplicates through
        /// OzTuple equality.
        /// </summary>
        private List<OzTuple<int, TransportType>> _anyAddressPorts;
        private List<Endpoint> _fixedAddressPorts;
        private object _lockObj;

        public IEnumerable<OzTuple<int, TransportType>> AnyAddressPorts
        {
            get { return _anyAddressPorts; }
        }

        public IEnumerable<Endpoint> FixedAddressPorts
        {
            get { return _fixedAddressPorts; }
        }

        public ListenPortConfigContainer()
        {
            _fixedAddressPorts = new List<Endpoint>();
            _anyAddressPorts = new List<OzTuple<int, TransportType>>();
            _lockObj = new object();
        }

        /// <summary>
        /// Returns false when an equal Endpoint is already stored, so each address, port and
        /// transport combination appears once as far as Endpoint equality decides.
        /// </summary>
        public bool TryAddPort(string address, int port, TransportType transportType)
        {
            lock (_lockObj)
            {
                Endpoint ep = new Endpoint(address, transportType, port);
                if (_fixedAddressPorts.Contains(ep))
                    return false;
                _fixedAddressPorts.Add(ep);
                return true;
            }
        }

        public bool TryRemovePort(string address, int port, TransportType transportType)
        {
            lock (_lockObj)
            {
                Endpoint ep = new Endpoint(address, transportType, port);
                if (!_fixedAddressPorts.Contains(ep))
                    return false;
                _fixedAddressPorts.Remove(ep);
                return true;
            }
        }

        public bool TryAddAnyAddressPort(int port, TransportType transportType)
        {
            lock (_lockObj)
            {
                OzTuple<int, TransportType> ep = new OzTuple<int, TransportType>(port, transportType);
                if (_anyAddressPorts.Contains(ep))
                    return false;
                _anyAddressPorts.Add(ep);
                return true;
            }
        }

        public bool TryRemoveAnyAddressPort(int port, TransportType transportType)
        {
            lock (_lockObj)
            {
                OzTuple<int, TransportType> ep = new OzTuple<int, TransportType>(port, transportType);
                if (!_anyAddressPorts.Contains(ep))
                    return false;
                _anyAddressPorts.Remove(ep);
                return true;
            }
        }

        /// <summary>
        /// Replaces both lists with new ones instead of emptying them, so an enumerable read
        /// earlier from a property still refers to the old list and its entries.
        /// </summary>
        public void Clear()
        {
            lock (_lockObj)
            {
                _anyAddressPorts = new List<OzTuple<int, TransportType>>();
                _fixedAddressPorts = new List<Endpoint>();
            }
        }
    }
}
