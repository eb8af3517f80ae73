/*
 * Classic address attribute typed RESPONSE_ADDRESS that uses the mapped-address layout.
 */
namespace Ozeki.Network
{
    internal class ResponseAddressAttribute : MappedAddressAttribute
    {
        public ResponseAddressAttribute()
        {
            Type = AttributeType.RESPONSE_ADDRESS;
            IsClassicSTUNAttribute = true;
        }

        #region Methods
        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Allowed only in Binding Requests; after that the inherited IPv4-only classic check
            // runs, and the MAPPED_ADDRESS rule is skipped since Type differs.
            if (messageType != MessageType.BindingRequest)
                return new AttributeValidationResult(
                    AttributeErrorCode.MessageTypeError, 
                    "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Request.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
