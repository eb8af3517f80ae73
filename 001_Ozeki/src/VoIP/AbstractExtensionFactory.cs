/*
 * Base factory for optional SIP stack extensions. Each hook returns null by default, and a
 * subclass overrides only the hooks it supplies.
 */
namespace Ozeki.VoIP
{
    public abstract class AbstractExtensionFactory
    {
        public virtual SIPStackExtensionTags CreateExtensionTags() { return null; }
        public virtual SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser) { return null; }
        public virtual IDialogManagerExtension CreateDialogManagerExtension(IDialogLayer dialogLayer) { return null; }
    }
}
