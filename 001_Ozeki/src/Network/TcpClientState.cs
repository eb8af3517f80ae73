/*
 * Holds a receive buffer of DotNetTcpClient.RECEIVE_BUFFER_SIZE (4,194,304) bytes.
 */
namespace Ozeki.Network
{
    internal class TcpClientState
    {
        public byte[] Buffer { get; private set; }

        public TcpClientState()
        {
            Buffer = new byte[DotNetTcpClient.RECEIVE_BUFFER_SIZE];
        }
    }
}
