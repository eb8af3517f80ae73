namespace Ozeki
{
    /// <summary>
    /// Shared values of connections.
    /// </summary>
    public static class OzConnection
    {
        /// <summary>
        /// A protocol stack's state, given as a byte.
        /// </summary>
        public enum State : byte
        {
            Disconnected,
            Connected
        }
    }
}
