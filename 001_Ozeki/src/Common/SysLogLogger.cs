using System;
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Common
{
    /// <summary>
    /// Ozeki.Common.SysLogLogger sends log messages to a SysLog server.
    /// </summary>
    internal class SysLogLogger : ILogger
    {
        private readonly SysLogClient client;
        private readonly string hostName;
        private bool closed;
        
        /// <summary>
        /// Creates an instance of Ozeki.Common.SysLogLogger.
        /// </summary>
        /// <param name="remoteIPAddress">IP Address of the remote host. This is the SysLog server.</param>
        public SysLogLogger(string remoteIPAddress)
        {
            // Without a non-loopback IPv4 address, client stays null and Append and Close do
            // nothing.
            IPAddress localIPAddress = IPHelper.GetAddress(AddressFamily.InterNetwork);
            hostName = Dns.GetHostName();
            if (localIPAddress == null)
            {
                return;
            }

            // if the SysLog server runs on the same machine, the address should
            // be "127.0.0.1". Otherwise server must be set to the network IP address
            // of the machine which runs the SysLog server
            client = new SysLogClient(localIPAddress) {RemoteIp = remoteIPAddress};
        }

        /// <summary>
        /// Closes the SysLogLogger.
        /// </summary>
        public void Close()
        {
            if (closed)
            {
                return;
            }
            // Set before closing so repeated calls return at once.
            closed = true;
            if (client != null)
                client.Close();
        }

        /// <summary>
        /// Appends log event.
        /// </summary>
        /// <param name="logEvent">Log event to be appended.</param>
        public void Append(LogEvent logEvent)
        {
            if (client == null) return;
            // Every message uses the User facility; the log level is cast directly to the syslog
            // severity.
            var priority = new SysPriority(SysFacility.User, logEvent.Level);
            // The header time is taken when the event is appended.
            var header = new SysHeader(hostName, DateTime.Now);
            var message = new SysMessage(logEvent.Message);
            client.Send(new SysLogMessage(priority, header, message));
        }
    }
}
