namespace Ozeki.Media
{
    /// <summary>
    /// Format-specific parameters attribute. The value is always "&lt;format&gt;
    /// &lt;parameters&gt;", so empty parameters still leave a trailing space, for example "96 ".
    /// </summary>
    public class FmtpAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets the format field.
        /// </summary>
        public string Format { get; private set; }

        /// <summary>
        /// Gets the format specific parameters.
        /// </summary>
        public string FormatSpecificParameters { get; private set; }

        public FmtpAttribute() : base()
        {
        }

        public FmtpAttribute(string format, string parameters) :
            base(SDPAttributeType.Fmtp, "fmtp", string.Format("{0} {1}", format, parameters))
        {
            Format = format;
            FormatSpecificParameters = parameters;
        }
    }
}
