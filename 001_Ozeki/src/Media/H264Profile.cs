namespace Ozeki.Media
{
    /// <summary>
    /// H.264 profiles by their profile_idc, the first byte of an SDP profile-level-id.
    /// </summary>
    public enum H264Profile
    {
        Baseline = 66,
        Main = 77,
        Extended = 88,
        High = 100,
    }
}
