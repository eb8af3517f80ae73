/*
 * Attribute error codes; NoError is 0 and no member uses the value 1.
 */
namespace Ozeki.Network
{
  internal enum AttributeErrorCode
  {
    NoError = 0,
    RFCError = 2,
    MessageTypeError = 3,
    IPError = 4,
    ErrorCodeError = 5,
  }
}
