/*
 * Classic address attribute typed SOURCE_ADDRESS that uses the mapped-address layout.
 */
namespace Ozeki.Network
{
    internal class SourceAddressAttribute : MappedAddressAttribute
    {
        public SourceAddressAttribute()
        {
            Type = AttributeType.SOURCE_ADDRESS;
            IsClassicSTUNAttribute = true;
        }

        #region Methods
        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Allowed only in Binding Responses; after that the inherited IPv4-only classic check
            // runs, and the MAPPED_ADDRESS rule is skipped since Type differs.
            if (messageType != MessageType.BindingResponse)
                return new AttributeValidationResult(
                    AttributeErrorCode.MessageTypeError,
                    "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Response.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
