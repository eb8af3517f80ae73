namespace Ozeki.VoIP
{
    /// <summary>
    /// The side a dialog was created on: as client (UAC) or as server (UAS).
    /// </summary>
    public enum SIPDialogSide
    {
        UAC,
        UAS
    }
}
