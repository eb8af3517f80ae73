using System.Collections.Generic;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// A session description (RFC 4566). SDPFields holds one slot per field in the order the
    /// lines are printed and parsed: v, o, s, i, u, e, p, c, b, t (with z), k, a, then the media
    /// descriptions. Empty slots are skipped when printing.
    /// </summary>
    public class SDPMessage : SDPField
    {
        public Dictionary<string, SDPField> SDPFields { get; private set; }

        public SDPMessage()
        {
            SDPFields = new Dictionary<string, SDPField>()
            {
                { "Version", new SDPProtoVersion(0) },
                { "Origin", null },
                { "SessionName", null },
                { "Information", null },
                { "Uri", null },
                { "Emails", new SDPFieldCollection<SDPEmail>() },
                { "Phones", new SDPFieldCollection<SDPPhoneNumber>() },
                { "Connection", null },
                { "Bandwidths", new SDPFieldCollection<SDPBandwidth>() },
                { "Times", null },
                { "Key", null },
                { "Attributes", new SDPFieldCollection<SDPAttribute>() },
                { "MediaDescriptions", new SDPFieldCollection<SDPMediaDescription>() }
            };
        }

        public SDPOrigin Origin
        {
            get { return SDPFields["Origin"] as SDPOrigin; }
            set { SDPFields["Origin"] = value; }
        }

        public SDPSessionName SessionName
        {
            get { return SDPFields["SessionName"] as SDPSessionName; }
            set { SDPFields["SessionName"] = value; }
        }

        public SDPConnection Connection
        {
            get { return SDPFields["Connection"] as SDPConnection; }
            set { SDPFields["Connection"] = value; }
        }

        public SDPTimeData Times
        {
            get { return SDPFields["Times"] as SDPTimeData; }
            set { SDPFields["Times"] = value; }
        }

        /// <summary>
        /// The live list of session-level attributes; null only if the slot was cleared.
        /// </summary>
        public List<SDPAttribute> Attributes
        {
            get
            {
                var collection = SDPFields["Attributes"] as SDPFieldCollection<SDPAttribute>;
                return collection == null ? null : collection.Collection;
            }
            set { SDPFields["Attributes"] = new SDPFieldCollection<SDPAttribute>(value); }
        }

        /// <summary>
        /// The live list of media descriptions; null only if the slot was cleared.
        /// </summary>
        public List<SDPMediaDescription> MediaDescriptions
        {
            get
            {
                var collection = SDPFields["MediaDescriptions"] as SDPFieldCollection<SDPMediaDescription>;
                return collection == null ? null : collection.Collection;
            }
            set { SDPFields["MediaDescriptions"] = new SDPFieldCollection<SDPMediaDescription>(value); }
        }

        public override string PrintSDPData()
        {
            var sb = new StringBuilder();
            foreach (var field in SDPFields.Values)
            {
                if (field != null)
                    sb.Append(field.PrintSDPData());
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return PrintSDPData();
        }
    }
}
