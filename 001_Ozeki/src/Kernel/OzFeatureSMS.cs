namespace Ozeki
{
    /// <summary>
    /// The kernel's SMS feature, which the platform SMS features extend.
    /// </summary>
    [OzA_NiceTypeName("SMS")]
    public class OzFeatureSMS : OzFeature
    {
        public static OzFeatureSMS Instance { get; } = new OzFeatureSMS();

        protected OzFeatureSMS()
        {
        }
    }
}
