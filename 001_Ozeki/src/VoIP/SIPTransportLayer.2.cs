/*
 * Transport layer of the SIP stack. As an ISIPProtocolLayer it moves messages. It also creates
 * client and server transports, connects them, listens on ports, unsubscribes listeners and closes
 * everything, raising events when a transport connects or closes. Two manipulator interfaces let
 * an application rewrite incoming and outgoing SDP and SIP text, and the SIP one can also supply
 * extra headers for outgoing messages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISIPTransportLayer : ISIPProtocolLayer
    {
        event EventHandler<TransportInfo> TransportConnected;
        event EventHandler<TransportClosedEventArgs> TransportClosed;

        void SetSDPMessageManipulator(ISDPMessageManipulator manipulator);
        void SetSIPMessageManipulator(ISIPMessageManipulator manipulator);

        TransportInfo CreateClientTransport(string localAddress, int localPort, TransportType transportType, IPEndPoint remoteEP);
        bool CreateServerTransport(TransportInfo transportInfo);
        bool RemoveTransport(TransportInfo transportInfo);
        bool ConnectTransport(TransportInfo transportInfo, string remoteAddress, int remotePort);
        /// <summary>
        /// Three overloads take a local address without a port, a local address with an explicit
        /// port, or a prepared TransportInfo; each returns a TransportInfo.
        /// </summary>
        TransportInfo CreateAndConnectTransport(string localAddress, TransportType transportType, IPEndPoint remoteEP, string domain);
        TransportInfo CreateAndConnectTransport(string localAddress, int localPort, TransportType protocol, IPEndPoint remoteEP, string domain);
        TransportInfo CreateAndConnectTransport(TransportInfo transportInfo);
        /// <summary>
        /// Without a port this returns an IPEndPoint, while the overloads given a port return only
        /// a bool.
        /// </summary>
        IPEndPoint ListenPort(string localAddress, TransportType transportType);
        bool ListenPort(string localAddress, int port, TransportType transportType);
        bool ListenPort(int port, TransportType transportType);
        bool UnsubscribeListenPort(string localAddress, int port, TransportType transportType);
        bool UnsubscribeListenPorts();
        void CloseTransports();
    }

    public interface ISDPMessageManipulator
    {
        string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo);
        string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo);
    }

    public interface ISIPMessageManipulator
    {
        string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo);
        string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo);
        IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo);
    }
   
}
