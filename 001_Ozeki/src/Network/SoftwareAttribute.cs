/*
 * String attribute typed SOFTWARE with a maximum length of 763.
 */
namespace Ozeki.Network
{
    internal class SoftwareAttribute : StringAttribute
    {
        public SoftwareAttribute()
        {
            Type = AttributeType.SOFTWARE;
            MaxLength = 763;
        }
    }
}
