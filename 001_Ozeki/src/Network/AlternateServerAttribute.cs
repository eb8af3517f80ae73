/*
 * Uses the MappedAddressAttribute layout but tags it with the ALTERNATE-SERVER attribute type.
 */
namespace Ozeki.Network 
{
    internal class AlternateServerAttribute : MappedAddressAttribute
    {
        public AlternateServerAttribute() : base()
        {
            Type = AttributeType.ALTERNATE_SERVER;
        }
    }
}
