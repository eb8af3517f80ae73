namespace Ozeki
{
    /// <summary>
    /// What became of data handed to a connection or a protocol.
    /// </summary>
    public enum OzProcResult
    {
        Successful,
        Rejected,
        Processed,
        Undefined,
        Rejected_Procd,
        Completed,
        CompletedNotTaken
    }
}
