namespace Ozeki.Media
{
    /// <summary>
    /// Orientation attribute.
    /// 
    /// Semantic Definition:
    /// Category: Property
    /// Value: The value for a sample video or photo. Other values of "seascape" and "landscape" may apply for 
    /// cameras that are NOT hand-held. 
    /// Usage Level: Media
    /// Charset Dependent: No 
    /// Example: a=orient:portrait
    /// </summary>
    internal class OrientAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the media orientation.
        /// </summary>
        public MediaOrientation Orientation { get; private set; }

        public OrientAttribute()
        {
        }

        /// <summary>
        /// Value holds the text from ToSDPValue, so Unknown prints as "a=orient:".
        /// </summary>
        public OrientAttribute(MediaOrientation orientation)
            : base(SDPAttributeType.Orientation, "orient", orientation.ToSDPValue())
        {
            Orientation = orientation;
        }
    }
}
