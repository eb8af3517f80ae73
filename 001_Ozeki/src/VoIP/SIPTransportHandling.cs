/*
 * Transport-management contracts. A manager renews, removes or closes a client's transport, reacts
 * to a removed local address, and raises connection-error and transport-change events. A selector
 * pairs real and modified TransportInfo, and a container stores ITransport objects keyed by
 * TransportInfo. A remover tracks transport infos by string registration ID or integer direct-IP
 * ID.
 */
using System;
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public enum ConnectionState
    {
        /// <summary>
        /// Disconnected is 0, the default for an unset field.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
    }

    public interface ITransportManager
    {
        event EventHandler ConnectionError;
        event EventHandler<TransportInfo> TransportChanged;

        SIPClientNetworkInfo ReNew();
        bool Remove();
        void Close();
        void OnNetworkAddressRemoved(string removedAddress);
    }


    public interface ISIPTransportSelector
    {
        void AddTransportInfoPair(TransportInfo realTransportInfo, TransportInfo modifiedTransportInfo);
        /// <summary>
        /// Pairs are removed by the modified TransportInfo alone.
        /// </summary>
        bool RemoveTransportInfoPair(TransportInfo modifiedTransportInfo);
        ITransport GetTransport(TransportInfo transportInfo);
    }

   

    public interface ISIPTransportContainer
    {
        bool AddTransport(TransportInfo key, ITransport transport);
        /// <summary>
        /// The bool tells whether a transport was removed, and the out parameter carries it back.
        /// </summary>
        bool RemoveTransport(TransportInfo key, out ITransport transport);
        ITransport GetTransport(TransportInfo key);
        ICollection<ITransport> GetAllTransports();
        void Clear();
    }

    public interface IServerTransportRemover
    {
        void AddRegisterTransportInfo(string id, TransportInfo transportInfo);
        void RemoveRegisterTransportInfo(string id);
        void AddDirectIpTransportInfo(int id, TransportInfo transportInfo);
        void RemoveDirectIpTransportInfo(int id);
        void Reset();
    }
}
