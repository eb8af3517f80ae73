using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Holds a STUN or TURN server's address and credentials, and caches the resolved endpoint so
    /// DNS is not queried on every call.
    /// </summary>
    public class NatRemoteServer
    {
        public const int DefaultPort = 3478;
        private IPEndPoint _transportAddress;
        private DateTime? _lastResolveDate;

        /// <summary>
        /// Creates an instance of <see cref="NatRemoteServer" /> class using specified address.
        /// </summary>
        /// <param name="address">FDQN or IP address of the remote server.</param>
        public NatRemoteServer(string address) : this(address, string.Empty, string.Empty)
        { }

        /// <summary>
        /// Creates an instance of <see cref="NatRemoteServer" /> class using specified data.
        /// </summary>
        /// <param name="address">FDQN or IP address of the remote server.</param>
        /// <param name="userName">UserName to be used to authenticate with the remote server.</param>
        /// <param name="password">Password to be used to authenticate with the remote server.</param>
        public NatRemoteServer(string address, string userName, string password)
        {
            Address = address;
            UserName = userName;
            Password = password;
            ReResolveAddress = true;
            ReTryFailedResolve = true;
            // Unit is minutes; with 5, an address resolved at 10:00 is resolved again on the first
            // call after 10:05.
            ResolveInterval = 5;//5minutes
        }

        /// <summary>
        /// Gets the username for the current server.
        /// </summary>
        public string UserName { get; internal set; }

        /// <summary>
        /// Gets or sets the realm for the current server
        /// </summary>
        internal string Realm { get; set; }

        /// <summary>
        /// Gets or sets the nonce for the current server.
        /// </summary>
        internal string Nonce { get; set; }

        /// <summary>
        /// Gets the password for the current server.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the address (DNS name/IP) of the current server.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Indicates whether the server name should be resolved again by <see cref="GetTransportAddress" /> once <see cref="ResolveInterval" /> has elapsed.
        /// </summary>
        public bool ReResolveAddress { get; set; }

        /// <summary>
        /// Time in minutes between each name resolve (soft resolve).
        /// </summary>
        public int ResolveInterval { get; set; }

        /// <summary>
        /// Indicates whether method <see cref="GetTransportAddress" /> should retry name resolution in case of failure.
        /// </summary>
        public bool ReTryFailedResolve { get; set; }

        /// <summary>
        /// Returns the resolved IPEndPoint of the STUN server for the current transport layer.
        /// </summary>
        /// <returns></returns>
        public IPEndPoint GetTransportAddress()
        {
            // The resolve time is stamped before resolving, so a failed lookup also waits a full
            // interval before the next attempt.
            if (NeedResolve())
            {
                _lastResolveDate = DateTime.Now;
                // An address without a port uses 3478.
                var p = IPHelper.SplitAddress(Address, DefaultPort);
                _transportAddress = IPEndPointResolver.CreateIPEndPoint(p.Item1, p.Item2);
            }
            return _transportAddress;
        }

        /// <summary>
        /// The first call always resolves; later calls follow the failed or existing policy
        /// depending on whether the last result was null.
        /// </summary>
        private bool NeedResolve()
        {
            if (!_lastResolveDate.HasValue)
                return true;

            if (_transportAddress == null)
                return NeedResolveFailed();

            return NeedResolveExisting();
        }

        private bool NeedResolveFailed()
        {
            if (!ReTryFailedResolve)
                return false;

            return ResolveTimeElapsed();
        }

        private bool NeedResolveExisting()
        {
            if (!ReResolveAddress)
                return false;

            return ResolveTimeElapsed();
        }

        private bool ResolveTimeElapsed()
        {
            if (!_lastResolveDate.HasValue)
                return true;

            // Strict comparison, so a call at exactly the interval does not resolve yet.
            return _lastResolveDate.Value.AddMinutes(ResolveInterval) < DateTime.Now;
        }

        /// <summary>
        /// Determines whether the specified object equals the current server.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var remoteServer = obj as NatRemoteServer;
            if (remoteServer == null)
                return false;

            if (Password != remoteServer.Password)
                return false;

            if (UserName != remoteServer.UserName)
                return false;

            if (Address != remoteServer.Address)
                return false;

            return true;
        }

        /// <summary>
        /// Serves as the hash function.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Throws when any of the three strings is null; the one-argument constructor passes
            // empty strings to avoid this.
            return Password.GetHashCode() + UserName.GetHashCode() + Address.GetHashCode();
        }

        /// <summary>
        /// Returns the address of the server.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}", Address);
        }
    }
}
