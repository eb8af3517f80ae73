/*
 * Wraps a name and a value as an ExtensionHeader built at construction, which can be read only
 * inside the assembly.
 */
namespace Ozeki.VoIP
{
    public sealed class PreparedExtensionHeader
    {
        internal ExtensionHeader ExtensionHeader { get; private set; }

        public PreparedExtensionHeader(string name, string value)
        {
            ExtensionHeader = new ExtensionHeader(name, value);
        }
    }
}
