namespace Ozeki.VoIP
{
    /// <summary>
    /// Log codes of the media handlers attached to calls, registered by MediaLogSource.
    /// </summary>
    public static class VoIPLogCode
    {
        public const int ClassCreated = 56000;
        public const int ClassDisposed = 56002;
        public const int AttachedToCall = 56008;
        public const int Detached = 56009;
        public const int MediaReceiverFormatsChanged = 56010;
    }
}
