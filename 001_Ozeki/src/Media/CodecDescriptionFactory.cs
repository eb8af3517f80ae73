using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Responsible to get codec description by payload number and media type
    /// </summary>
    public class CodecDescriptionFactory : ISDPCodecDescriptionFactory
    {
        /// <summary>
        /// Lookups are delegated to the codec factory manager; this class holds no state of its
        /// own.
        /// </summary>
        private ICodecFactoryManager _codecFactory;

        public CodecDescriptionFactory(DependencyContainer container)
        {
            this._codecFactory = container.Resolve<ICodecFactoryManager>();
        }

        public CodecDescriptionFactory(ICodecFactoryManager codecFactory)
        {
            this._codecFactory = codecFactory;
        }

        /// <summary>
        /// Get CodecDescription by payload number and media type
        /// </summary>
        /// <param name="payloadType">Payload number of the codec</param>
        /// <param name="mediaType">Media type of the codec</param>
        /// <returns>CodecDescription</returns>
        public CodecDescription GetCodecDescription(int payloadType, MediaType mediaType)
        {
            // The result for an unknown payload type or media type is whatever the manager
            // returns.
            return this._codecFactory.GetCodecDescription(payloadType, mediaType);
        }
    }
}
