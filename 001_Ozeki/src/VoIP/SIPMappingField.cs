namespace Ozeki.VoIP
{
    /// <summary>
    /// A part of a SIP request that a header mapper reads or writes.
    /// </summary>
    public enum SIPMappingField
    {
        RequestUri_User,
        RequestUri_Host,
        From_DisplayName,
        From_User,
        From_Host,
        To_DisplayName,
        To_User,
        To_Host,
        Contact_User,
        Contact_Host,
        PAssertedIdentity_DisplayName,
        PAssertedIdentity_User,
        PAssertedIdentity_Host,
        RemotePartyID_CallingParty_DisplayName,
        RemotePartyID_CallingParty_User,
        RemotePartyID_CallingParty_Host,
        RemotePartyID_CalledParty_DisplayName,
        RemotePartyID_CalledParty_User,
        RemotePartyID_CalledParty_Host,
        UserAgent
    }
}
