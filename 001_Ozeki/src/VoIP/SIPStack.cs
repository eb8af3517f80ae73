using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP stack that connects the transport, transaction, dialog and user agent layers.
    /// </summary>
    public class SIPStack
    {
        private MessageFactory messageFactory;
        private ISIPTransportLayer sipTransportLayer;
        private ITransactionLayer transactionLayer;
        private IDialogLayer dialogLayer;
        private IUserAgentLayer userAgent;
        private ISIPParser parser;

        /// <summary>
        /// Layers are resolved before they are linked. The chain runs transport, transaction,
        /// dialog, user agent, and incoming messages climb it in that order.
        /// </summary>
        public SIPStack(DependencyContainer container)
        {
            sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            transactionLayer = container.Resolve<ITransactionLayer>();
            dialogLayer = container.Resolve<IDialogLayer>();
            userAgent = container.Resolve<IUserAgentLayer>();
            messageFactory = container.Resolve<MessageFactory>();
            parser = container.Resolve<ISIPParser>();
            ConnectLayers(sipTransportLayer, transactionLayer); //messages when coming in from sipTransportLayer...they go onto the transactionLayer
            ConnectLayers(transactionLayer, dialogLayer);
            ConnectLayers(dialogLayer, userAgent);
        }

        /// <summary>
        /// Registers a SIP stack extension by an extension factory which is able to treat custom SIP methods and headers etc.
        /// </summary>
        /// <param name="extensionFactory">The extension where the SIP stack has to be extended. <see cref="AbstractExtensionFactory"/></param>
        public void RegisterExtension(AbstractExtensionFactory extensionFactory)
        {
            // The parser, message factory and dialog layer all receive the same factory, so new
            // methods are parsed, advertised and handled together.
            parser.RegisterParserExtension(extensionFactory);
            messageFactory.RegisterExtension(extensionFactory);
            dialogLayer.RegisterExtension(extensionFactory);
        }

        /// <summary>
        /// Registers callbacks at the level of the User Agent.
        /// </summary>
        /// <param name="userAgentExtension">Defiens unhandled requests and responses and SetRoutingPolicy functions.</param>
        public void RegisterUserAgentExtension(IUserAgentExtension userAgentExtension)
        {
            userAgent.RegisterUserAgentExtension(userAgentExtension);
        }

        /// <summary>
        /// Registers callbacks at the level of the User Agent Client. 
        /// </summary>
        /// <param name="uacExtension">Defines unhandled responses and client side dialog routing policy.</param>
        public void RegisterUACExtension(IUACExtension uacExtension)
        {
            // UAC and UAS extensions go to the same registration method as general ones.
            userAgent.RegisterUserAgentExtension(uacExtension);
        }

        /// <summary>
        /// Registers callbacks at the level of the User Agent Server.
        /// </summary>
        /// <param name="uasExtension">Defines unhandled requests and server side dialog routing policy.</param>
        public void RegisterUASExtension(IUASExtension uasExtension)
        {
            userAgent.RegisterUserAgentExtension(uasExtension);
        }
     
        /// <summary>
        /// Links both directions, so each pair must be connected once and in lower-then-upper
        /// order.
        /// </summary>
        private void ConnectLayers(ISIPProtocolLayer lowerLayer, ISIPProtocolLayer upperLayer)
        {
            lowerLayer.ItsUpperLayer = upperLayer;
            upperLayer.ItsLowerLayer = lowerLayer;
        }
    }

}
