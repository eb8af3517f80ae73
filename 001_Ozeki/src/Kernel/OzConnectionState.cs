namespace Ozeki
{
    /// <summary>
    /// The state of a connection or of a protocol level.
    /// </summary>
    public enum OzConnectionState
    {
        DISCONNECTED,
        CONNECTED,
        ERROR,
        Connecting,
        Disconnecting,

        Connected = CONNECTED,
        Disconnected = DISCONNECTED
    }
}
