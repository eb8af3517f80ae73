using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Quality attribute.
    /// 
    /// Semantic Definition:
    /// Category: Property
    /// Value: quality-field = "quality" ":" quality-value
    /// quality-value = %x30-39 ; 0 to 9
    /// Usage Level: Any
    /// Charset Dependent: No 
    /// Example:
    /// a=quality:9
    /// </summary>
    internal class QualityAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the suggestted quality.
        /// </summary>
        public Int32 Quality { get; private set; }

        public QualityAttribute()
        {
        }

        /// <summary>
        /// The value is printed as given, with no range check here; clamping happens only in
        /// SDPAttributeFactory.CreateQuality.
        /// </summary>
        public QualityAttribute(Int32 quality)
            : base(SDPAttributeType.Quality, "quality", quality.ToString())
        {
            Quality = quality;
        }
    }
}
