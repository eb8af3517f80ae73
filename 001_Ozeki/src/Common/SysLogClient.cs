/*
 * Sends syslog messages as ASCII text over UDP from a local address to a remote host, on port 514
 * by default, connecting on the first Send.
 */
using System.Net;
using System.Text;

namespace Ozeki.Common
{
    internal class SysLogClient
    {
        private readonly IPEndPoint ipLocalEndPoint;
        private readonly UDPClientEx client;
        private string remoteIp;

        public SysLogClient(IPAddress address)
        {
            // the SysLog defines the default port as 514
            RemotePort = 514;
            // Port 0 lets the operating system pick the local port.
            ipLocalEndPoint = new IPEndPoint(address, 0);
            client = new UDPClientEx(ipLocalEndPoint);
        }

        public bool IsActive { get { return client.IsActive; } }

        public int RemotePort { get; set; }

        public string RemoteIp
        {
            get { return remoteIp; }
            set
            {
                // The remote address can be set only once, and only before the socket has
                // connected.
                if (remoteIp == null && !IsActive)
                {
                    remoteIp = value;
                }
            }
        }

        public void Send(SysLogMessage message)
        {
            if (!client.IsActive)
            {
                client.Connect(remoteIp, RemotePort);
            }
            // If connecting left the client inactive, the message is dropped without error.
            if (!client.IsActive)
            {
                return;
            }
            byte[] sendBytes = Encoding.ASCII.GetBytes(message.ToString());
            client.Send(sendBytes, sendBytes.Length);
        }

        public void Close()
        {
            if (client.IsActive)
                client.Close();
        }
    }
}
