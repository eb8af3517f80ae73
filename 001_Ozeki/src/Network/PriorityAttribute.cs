/*
 * UInt32 attribute typed PRIORITY; value handling is inherited unchanged.
 */
using System;

namespace Ozeki.Network
{
    internal class PriorityAttribute : UInt32Attribute
    {
        public PriorityAttribute()
        {
            Type = AttributeType.PRIORITY;
        }
    }
}
