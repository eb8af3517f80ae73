/*
 * Plugs SUBSCRIBE/NOTIFY support into the SIP stack by advertising both methods, supplying the RFC
 * 3265 parser extension, and creating the dialog manager extension from the stored dependency
 * container.
 */
using Ozeki.Common;

namespace Ozeki.VoIP {
	public class SubscribeNotifyExtensionFactory : AbstractExtensionFactory {
		private DependencyContainer _container;

		public SubscribeNotifyExtensionFactory(DependencyContainer container) {
			_container = container;
		}

		public override SIPStackExtensionTags CreateExtensionTags() {
			return new SIPStackExtensionTags() {
				AllowedMethods = { "SUBSCRIBE", "NOTIFY" }
			};
		}

		public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser) {
			return new RFC3265ParserExtension(parser);
		}

		public override IDialogManagerExtension CreateDialogManagerExtension(IDialogLayer dialogLayer) {
			return new SubscribeExtension(_container);
		}
	}
}
