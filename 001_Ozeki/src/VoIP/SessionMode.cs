namespace Ozeki.VoIP
{
    /// <summary>
    /// How a PBX session carries the media: peer to peer between the legs, or relayed.
    /// </summary>
    public enum SessionMode
    {
        ForceP2P,
        PreferP2P
    }
}
