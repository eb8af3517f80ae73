using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class contains information about capabilities of a VoIP application
    /// </summary>
    public sealed class SIPStackExtensionTags
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SIPStackExtensionTags()
        {
            // All three lists start empty rather than null, so callers can add to them straight
            // away.
            this.AllowedMethods = new List<string>();
            this.SupportedOptionTags = new List<string>();
            this.AcceptRange = new List<AcceptRange>();
        }
        /// <summary>
        /// The supported methods
        /// </summary>
        public List<string> AllowedMethods { get; set; }
        /// <summary>
        /// The supported option tags
        /// </summary>
        public List<string> SupportedOptionTags { get; set; }
        /// <summary>
        /// The supported accept ranges
        /// </summary>
        public List<AcceptRange> AcceptRange { get; set; }
    }
}
