/*
 * String attribute typed NONCE with a maximum length of 763.
 */
namespace Ozeki.Network
{
    internal class NonceAttribute : StringAttribute
    {
        public NonceAttribute()
        {
            Type = AttributeType.NONCE;
            MaxLength = 763;
        }
    }
}
