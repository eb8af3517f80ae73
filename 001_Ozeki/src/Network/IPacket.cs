namespace Ozeki.Network
{
    /// <summary>
    /// Data that a transport sends, as bytes.
    /// </summary>
    public interface IPacket
    {
        byte[] Bytes { get; }
    }
}
