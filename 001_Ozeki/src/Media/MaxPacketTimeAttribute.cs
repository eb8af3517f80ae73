namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Maximum Packet Time.
    /// 
    /// Semantic Definition: 
    /// Category: Property
    /// Value: As defined below
    /// Usage Level: Media
    /// Charset Dependent: No
    /// Purpose: See below
    /// 
    /// Example: 
    /// A=maxptime:40
    /// </summary>
    internal class MaxPacketTimeAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the maximum packetization time.
        /// </summary>
        public UInt64 MaximumPacketTime { get; private set; }

        public MaxPacketTimeAttribute()
        {
        }

        /// <summary>
        /// The value prints as the plain decimal number, for example "a=maxptime:40".
        /// </summary>
        public MaxPacketTimeAttribute(UInt64 maxPacketTime)
            : base(SDPAttributeType.MaxPacketizationTime, "maxptime", maxPacketTime.ToString())
        {
            MaximumPacketTime = maxPacketTime;
        }
    }
}
