namespace Ozeki
{
    /// <summary>
    /// The processor architecture the program runs on.
    /// </summary>
    public enum CPUPlatform
    {
        X86,
        X64,
        ARM
    }
}
