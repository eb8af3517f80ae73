namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Packet Time.
    /// 
    /// Semantic Definition: 
    /// Category: property 
    /// Value: As defined below 
    /// Usage Level: media 
    /// Charset Dependent: No 
    /// Purpose: see below 
    /// 
    /// Example: 
    /// a=ptime:20
    /// </summary>
    internal class PacketTimeAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the size of each packet.
        /// </summary>
        public UInt64 PacketTime { get; private set; }

        public PacketTimeAttribute()
        {
        }

        /// <summary>
        /// The value prints as the plain decimal number, for example "a=ptime:20".
        /// </summary>
        public PacketTimeAttribute(UInt64 ptime)
            : base(SDPAttributeType.PacketizationTime, "ptime", ptime.ToString())
        {
            PacketTime = ptime;
        }
    }
}
