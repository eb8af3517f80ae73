namespace Ozeki.VoIP
{
    /// <summary>
    /// Registration state of a phone line or SIP client.
    /// </summary>
    public enum RegState
    {
        NotRegistered,
        RegistrationRequested,
        RegistrationSucceeded,
        UnregRequested,
        RegistrationError,
        Error
    }
}
