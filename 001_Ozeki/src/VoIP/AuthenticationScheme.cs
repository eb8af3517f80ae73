namespace Ozeki.VoIP
{
    /// <summary>
    /// WWW-Authenticate header authentication scheme
	/// https://tools.ietf.org/html/rfc2617
    /// </summary>
    public enum AuthenticationScheme
    {
        /// <summary>
        /// DigestMD5 is 0, so an unset scheme means MD5 digest.
        /// </summary>
        [OzA_NiceTypeName("Digest, algorithm=MD5")]
        DigestMD5,
		[OzA_NiceTypeName("Digest, algorithm=SHA-256")]
		DigestSHA256
    }
}
