using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Reads an H.264 profile from SDP.
    /// </summary>
    public static class H264ProfileEx
    {
        /// <summary>
        /// Takes the profile_idc as two hex digits, for example "42" (Baseline) or "64" (High).
        /// A profile not listed in H264Profile is read as Baseline.
        /// </summary>
        public static H264Profile FromHexProfileId(string hexProfileId)
        {
            int profileIdc = Convert.ToInt32(hexProfileId, 16);
            if (Enum.IsDefined(typeof(H264Profile), profileIdc))
                return (H264Profile)profileIdc;
            return H264Profile.Baseline;
        }
    }
}
