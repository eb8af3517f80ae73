namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Conference Type.
    /// 
    /// Semantic Definition:
    /// Category: Property
    /// Value: As defined above 
    /// Usage Level: Media, Session 
    /// Charset Dependent: No 
    /// Purpose: see below 
    /// </summary>
    internal class ConferenceTypeAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the current conference type.
        /// </summary>
        public MediaConferenceType ConrferenceType { get; private set; }

        public ConferenceTypeAttribute()
        {
        }

        /// <summary>
        /// Value holds the text from ToSDPValue, so a type of Unknown prints as "a=type:" with an
        /// empty value.
        /// </summary>
        public ConferenceTypeAttribute(MediaConferenceType type)
            : base(SDPAttributeType.ConferenceType, "type", type.ToSDPValue())
        {
            ConrferenceType = type;
        }
    }
}
