namespace Ozeki.VoIP
{
    /// <summary>
    /// Maps response status codes to request errors.
    /// </summary>
    public static class SIPRequestErrorEx
    {
        /// <summary>
        /// Gets the SIPRequestError from the response status code.
        /// </summary>
        /// <param name="code">Response status code.</param>
        /// <returns>Returns SIPRequestError cooresponding to the given status code.</returns>
        public static SIPRequestError FromResponseCode(int code)
        {
            // Order matters: specific codes are matched before the general code of 400 or more.
            if (code == 415) { return SIPRequestError.UnsupportedMediaType; }
            else if (code == 401 || code == 407)
            {
                // Both authentication challenges, 401 and 407, are reported as Forbidden, the same
                // as 403.
                return SIPRequestError.Forbidden;
            }
            else if (code == 405 /* Method not allowed */)
            {
                return SIPRequestError.MethodNotAllowed;
            }
            else if (code == 403)
            {
                return SIPRequestError.Forbidden;
            }
            else if (code >= 400)
            {
                return SIPRequestError.RequestFailure;
            }
            // Every code below 400, including provisional and redirect codes, counts as no error.
            return SIPRequestError.NoError;
        }

        /// <summary>
        /// Gets the SIPRequestError from the response object
        /// </summary>
        /// <param name="resp">The response</param>
        /// <returns>SIPRequestError form the response object</returns>
        public static SIPRequestError FromSIPMessage(Response resp)
        {
            return FromResponseCode(resp.StatusLine.StatusCode);
        }
    }
}
