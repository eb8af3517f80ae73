namespace Ozeki.VoIP
{
    /// <summary>
    /// Determines whether the object can allow the conversion of this object to SIP header.
    /// </summary>
    public interface IResponseSIPHeader
    {
        /// <summary>
        /// Converts this object to a SIP header.
        /// </summary>
        /// <returns>Returns with a SIP header.</returns>
        Header ToSIPHeader();
    }
}
