/*
 * Holds an "ice-options" attribute; the value string goes to the base unchanged, while the value
 * constructor starts Tags as an empty list.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    public class IceOptionsAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the ice option tags.
        /// </summary>
        public List<string> Tags { get; private set; }

        public IceOptionsAttribute()
            : base()
        {
        }

        public IceOptionsAttribute(string val)
            : base(SDPAttributeType.IceOptions, "ice-options", val)
        {
            Tags = new List<string>();
        }
    }
}
