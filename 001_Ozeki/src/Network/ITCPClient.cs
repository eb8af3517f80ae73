using System;

namespace Ozeki.Network
{
    /// <summary>
    /// Interface of ITCPClient
    /// </summary>
    internal interface ITCPClient
    {
        string RemoteAddress { get; }

        int RemotePort { get; }

        /// <summary>
        /// This can turn false without any call here. Subscribe to Disconnected to learn when it
        /// does.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Connect to server
        /// </summary>
        /// <param name="remoteHost">Remote host IP addresss</param>
        /// <param name="remotePort">Remote host port</param>
        /// <returns>Connect succeeded, false must close instance and create new one if want reconnection</returns>
        bool Connect(string remoteHost, int remotePort);

        event EventHandler Disconnected;
    }
}
