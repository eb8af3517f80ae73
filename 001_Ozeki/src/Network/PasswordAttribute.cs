/*
 * String attribute typed PASSWORD, encoded as ASCII, marked classic and capped at a maximum length
 * of 4000.
 */
using System.Text;

namespace Ozeki.Network
{
    internal class PasswordAttribute : StringAttribute
    {
        public PasswordAttribute()
        {
            Type = AttributeType.PASSWORD;
            Encoding = new ASCIIEncoding();
            IsClassicSTUNAttribute = true;
            MaxLength = 4000;
        }

        #region Methods
        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Rejected outside Shared Secret Responses before the inherited string checks run.
            if (messageType != MessageType.SharedSecretResponse)
                return new AttributeValidationResult
                    (AttributeErrorCode.MessageTypeError, 
                    "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Shared Secret Response.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
