/*
 * String attribute typed REALM with a maximum length of 763.
 */
namespace Ozeki.Network
{
    internal class RealmAttribute : StringAttribute
    {
        public RealmAttribute()
        {
            Type = AttributeType.REALM;
            MaxLength = 763;
        }
    }
}
