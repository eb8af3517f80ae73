namespace Ozeki
{
    /// <summary>
    /// A library's entry for the kernel. The context is the platform's execution context (on
    /// Android the kernel service).
    /// </summary>
    public abstract class OzLoader
    {
        public abstract void CreateTypes(object context);
        public abstract void CreateFeatures(object context);
        public abstract void CreateApps(object context);
    }
}
