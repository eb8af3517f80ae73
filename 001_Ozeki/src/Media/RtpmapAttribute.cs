using System;

namespace Ozeki.Media
{
    public class RtpmapAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the payload type of the rtpmap attribute.
        /// </summary>
        public UInt32 PayloadType { get; private set; }

        /// <summary>
        /// Gets the encoding name.
        /// </summary>
        public string EncodingName { get; private set; }

        /// <summary>
        /// Gets the clock rate.
        /// </summary>
        public Int32 ClockRate { get; private set; }

        /// <summary>
        /// Gets any other dependent parameters.
        /// </summary>
        public string EncodingParameters { get; private set; }

        public RtpmapAttribute(UInt32 payloadType, string name, Int32 clockRate)
            : this(payloadType, name, clockRate, null)
        {
        }

        /// <summary>
        /// The value is built here rather than passed to the base constructor. For example, payload
        /// 0, name PCMU and rate 8000 give "0 PCMU/8000"; with parameters "2" it becomes "0
        /// PCMU/8000/2".
        /// </summary>
        public RtpmapAttribute(UInt32 payloadType, string name, Int32 clockRate, string encodingParameters)
            : base(SDPAttributeType.RtpMap, "rtpmap")
        {
            PayloadType = payloadType;
            EncodingName = name;
            ClockRate = clockRate;
            EncodingParameters = encodingParameters;

            Value = string.Format("{0} {1}/{2}", payloadType, name, clockRate);

            if (!String.IsNullOrEmpty(encodingParameters))
            {
                Value += "/" + encodingParameters;
            }
        }
    }
}
