/*
 * Carries the outcome of an attribute check: an error code plus a readable message. Valid returns
 * a fresh NoError result with an empty message each time it is read. Equals compares only
 * ErrorCode, so two results that differ only in message count as equal, which lets callers test a
 * result against Valid.
 */
namespace Ozeki.Network
{
    internal class AttributeValidationResult
    {
        internal AttributeErrorCode ErrorCode { get; set; }
        public string Message { get; set; }

        internal static AttributeValidationResult Valid
        {
            get { return new AttributeValidationResult(AttributeErrorCode.NoError, ""); }
        }

        public AttributeValidationResult(AttributeErrorCode errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public override bool Equals(object obj)
        {
            return ((AttributeValidationResult) obj).ErrorCode == this.ErrorCode;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
