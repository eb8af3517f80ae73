/*
 * String attribute typed USERNAME with a maximum length of 513, switched to ASCII encoding in
 * classic mode.
 */
namespace Ozeki.Network
{
    using System.Text;

    internal class UsernameAttribute : StringAttribute
    {
        public UsernameAttribute()
            : this(false)
        {
        }

        public UsernameAttribute(bool isClassicSTUNAttribute)
        {
            Type = AttributeType.USERNAME;
            MaxLength = 513;
            IsClassicSTUNAttribute = isClassicSTUNAttribute;
            if (isClassicSTUNAttribute) Encoding = new ASCIIEncoding();
        }

        #region Methods
        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // When rfc is the MessageProtocol zero value, anything but a Shared Secret Response is
            // rejected; otherwise only the inherited string checks apply.
            if (rfc == 0 && messageType != MessageType.SharedSecretResponse)
                return new AttributeValidationResult(
                    AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type + ". (The " + Type + " is always present in a Shared Secret Response, along with the PASSWORD.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
