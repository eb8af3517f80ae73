using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents the media fields of a sdp packet.
    /// </summary>
    public class SDPMediaDescription : SDPField
    {
        /// <summary>
        /// Provides key-value pair access to the sdp media fields.
        /// </summary>
        public Dictionary<string, SDPField> SDPFields { get; private set; }

        /// <summary>
        /// Gets or sets the used media description.
        /// </summary>
        public SDPMedia Media
        {
            // Every key is added in the constructor, so this indexer never throws; it returns null
            // while the field is unset.
            get { return SDPFields["Media"] as SDPMedia; }
            set { SDPFields["Media"] = value; }
        }

        /// <summary>
        /// Gets or sets the media information.
        /// </summary>
        public SDPInformation Information
        {
            get { return SDPFields["Information"] as SDPInformation; }
            set { SDPFields["Information"] = value; }
        }

        /// <summary>
        /// Gets or sets all the connection data.
        /// </summary>
        public IEnumerable<SDPConnection> Connections
        {
            get
            {
                // The setters always store an SDPFieldCollection, so this as-cast is null only
                // when the entry was explicitly set to null through SDPFields.
                SDPFieldCollection<SDPConnection> @field = SDPFields["Connections"] as SDPFieldCollection<SDPConnection>;

                if(@field == null)
                {
                    return null;
                }

                return @field.Collection;
            }
            set
            {
                // Assigning null throws, because the collection constructor calls ToList on the
                // sequence.
                SDPFields["Connections"] = new SDPFieldCollection<SDPConnection>(value);
            }
        }

        /// <summary>
        /// Gets or sets all the listed bandwidth for the media.
        /// </summary>
        public IEnumerable<SDPBandwidth> Bandwidths
        {
            get
            {
                SDPFieldCollection<SDPBandwidth> @field = SDPFields["Bandwidths"] as SDPFieldCollection<SDPBandwidth>;

                if (@field == null)
                {
                    return null;
                }

                return @field.Collection;
            }
            set
            {
                SDPFields["Bandwidths"] = new SDPFieldCollection<SDPBandwidth>(value);
            }
        }

        /// <summary>
        /// Gets or sets the key information.
        /// </summary>
        public SDPKey Key
        {
            get { return SDPFields["Key"] as SDPKey; }
            set { SDPFields["Key"] = value; }
        }

        
        /// <summary>
        /// Gets or sets all the listed attribute data.
        /// </summary>
        public List<SDPAttribute> Attributes 
        {
            get
            {
                // The returned list is the live backing list, so Add and Remove on it change what
                // PrintSDPData emits.
                SDPFieldCollection<SDPAttribute> @field = SDPFields["Attributes"] as SDPFieldCollection<SDPAttribute>;

                if (@field == null)
                {
                    return null;
                }

                return @field.Collection;
            }
            set
            {
                SDPFields["Attributes"] = new SDPFieldCollection<SDPAttribute>(value);
            }
        }

        public SDPMediaDescription()
        {
            // Printing walks this dictionary, so the insertion order here fixes the line order:
            // media, information, connections, bandwidths, key, then attributes. Null entries are
            // skipped.
            SDPFields = new Dictionary<string, SDPField>() 
            { 
                { "Media", null }, 
                { "Information", null }, 
                { "Connections", new SDPFieldCollection<SDPConnection>() },
                { "Bandwidths", new SDPFieldCollection<SDPBandwidth>() },
                { "Key", null },
                { "Attributes", new SDPFieldCollection<SDPAttribute>() }
            };
        }

        /// <summary>
        /// Each field supplies its own CRLF, so the parts are concatenated with no separator.
        /// </summary>
        public override string PrintSDPData()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var field in SDPFields)
            {
                if (field.Value != null)
                {
                    sb.Append(field.Value.PrintSDPData());
                }
            }

            return sb.ToString();
        }
    }
}
