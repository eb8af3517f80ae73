namespace Ozeki.Network
{
    /// <summary>
    /// An address, port and transport protocol, as plain values. Two endpoints are equal when all
    /// three are.
    /// </summary>
    public class Endpoint
    {
        public string Address { get; private set; }

        public int Port { get; private set; }

        public TransportType Transport { get; private set; }

        public Endpoint(string address, TransportType transport, int port)
        {
            Address = address;
            Transport = transport;
            Port = port;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Endpoint;
            if (other == null)
                return false;
            return Address == other.Address && Port == other.Port && Transport == other.Transport;
        }

        public override int GetHashCode()
        {
            return ((Address == null ? 0 : Address.GetHashCode()) * 31 + Port) * 31 + (int)Transport;
        }

        /// <summary>
        /// For example "192.168.1.10:5060 (Udp)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1} ({2})", Address, Port, Transport);
        }
    }
}
