/*
 * Marker attribute whose only member sets its type to DONT_FRAGMENT.
 */
namespace Ozeki.Network
{
    internal class DontFramgentAttribute : STUN_Attribute 
    {
        public DontFramgentAttribute()
        {
            Type = AttributeType.DONT_FRAGMENT;
        }
    }
}
