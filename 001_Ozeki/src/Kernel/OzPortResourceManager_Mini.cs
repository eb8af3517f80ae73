namespace Ozeki
{
    /// <summary>
    /// Hands out ports; whether the operating system can say which ports are free.
    /// </summary>
    public static class OzPortResourceManager_Mini
    {
        public static bool PortAvailabilityProvidedByOS { get; set; } = true;
    }
}
