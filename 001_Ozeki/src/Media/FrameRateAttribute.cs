namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Maximum frame rate.
    /// 
    /// Semantic Definition: 
    /// Category: Property
    /// Value: frame-rate-field = "framerate" ":" frameratevalue
    /// frameratevalue = NonNegative ["." Fraction] 
    /// Usage Level: Media
    /// Charset Dependent: No 
    /// Example:
    /// a=framerate:30
    /// </summary>
    internal class FrameRateAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the frame rate in a integer.nn format.
        /// </summary>
        public UInt32 Integer { get; private set; }

        /// <summary>
        /// Fraction holds the digits written after the dot as an integer. For example, 29.97 is
        /// stored as Integer 29 and Fraction 97.
        /// </summary>
        public UInt32 Fraction { get; private set; }

        public double FrameRate
        {
            get
            {
                if (Fraction == 0)
                {
                    return Integer;
                }

                // Scales the fraction below 1 by its own digit count. For example, 97 has
                // Floor(Log10) of 1, so it is multiplied by 10^-2, giving 29 + 0.97 = 29.97.
                // Leading zeros are already lost at parse time, so "29.05" parses to Fraction 5
                // and comes out as 29.5.
                return Integer + Fraction * Math.Pow(10, -1 * (Math.Floor(Math.Log10(Fraction)) + 1));
            }
        }

        public FrameRateAttribute()
        {
        }

        public FrameRateAttribute(UInt32 integer, UInt32 fraction)
            : base(SDPAttributeType.FrameRate, "framerate", string.Format("{0}.{1}", integer, fraction))
        {
            Integer = integer;
            Fraction = fraction;
        }
    }
}
