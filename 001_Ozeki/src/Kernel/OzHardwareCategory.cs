namespace Ozeki
{
    /// <summary>
    /// What kind of device the program runs on.
    /// </summary>
    public enum OzHardwareCategory
    {
        Computer,
        SmartPhone,
        Tablet
    }
}
