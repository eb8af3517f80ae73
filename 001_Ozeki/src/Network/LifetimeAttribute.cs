/*
 * UInt32 attribute typed LIFETIME, starting at _DEFAULT_LIFETIME seconds.
 */
namespace Ozeki.Network
{
    internal class LifetimeAttribute : UInt32Attribute
    {
        /// <summary>
        /// Static and writable, so changing it affects every instance created afterwards.
        /// </summary>
        internal static uint _DEFAULT_LIFETIME = 300; // seconds

        public LifetimeAttribute()
        {
            Type = AttributeType.LIFETIME;
            Value = _DEFAULT_LIFETIME;
        }
    }
}
