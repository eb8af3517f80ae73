/*
 * Classic address attribute typed REFLECTED_FROM that uses the mapped-address layout.
 */
namespace Ozeki.Network
{
    internal class ReflectedFromAttribute : MappedAddressAttribute
    {
        public ReflectedFromAttribute()
        {
            Type = AttributeType.REFLECTED_FROM;
            IsClassicSTUNAttribute = true;
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Allowed only in Binding Responses; base validation then applies the IPv4-only
            // classic check.
            if (messageType != MessageType.BindingResponse)
                return new AttributeValidationResult
                    (AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Response.)");

            return base.Validate(rfc, messageType);
        }
    }
}
