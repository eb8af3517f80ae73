/*
 * Address attribute typed CHANGED_ADDRESS and marked classic, so it reuses the mapped-address wire
 * layout and the inherited IPv4-only check.
 */
namespace Ozeki.Network
{
    internal class ChangedAddressAttribute : MappedAddressAttribute
    {
        public ChangedAddressAttribute()
        {
            Type = AttributeType.CHANGED_ADDRESS;
            IsClassicSTUNAttribute = true;
        }

        #region Methods
        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Only Binding Responses may carry it; after that base validation runs, where the
            // MAPPED_ADDRESS-only rule is skipped because Type differs.
            if (messageType != MessageType.BindingResponse)
                return new AttributeValidationResult
                    (AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Response.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
