namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents the code of the PIdentity header.
    /// </summary>
    public static class PIdentityTypeEx
    {
        /// <summary>
        /// Converts the value of the PIdentityType to its equivalent string representation.
        /// </summary>
        /// <param name="type">The PIdentityType to convert.</param>
        /// <returns>The header name that belongs to the type.</returns>
        public static string AsString(this PIdentityType type)
        {
            switch (type)
            {
                case PIdentityType.PAssertedIdentity:
                    return "P-Asserted-Identity";
                case PIdentityType.PPreferredIdentity:
                    return "P-Preferred-Identity";
                default:
                    // Unknown types map to an empty string, not to a header name.
                    return "";
            }
        }
    }
}
