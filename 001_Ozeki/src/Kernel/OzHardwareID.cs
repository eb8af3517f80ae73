namespace Ozeki
{
    /// <summary>
    /// An identifier read from one piece of the machine's hardware.
    /// </summary>
    public abstract class OzHardwareID
    {
        public virtual OzHardwareIDLetter BetuKod { get; protected set; }

        public abstract string GetHardwareIDString();
    }
}
