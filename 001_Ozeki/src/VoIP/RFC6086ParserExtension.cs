namespace Ozeki.VoIP
{
    /// <summary>
    /// Extension of SIPParser class to parse INFO method introduced by RFC6086.
    /// </summary>
    public class RFC6086ParserExtension : SIPParserExtension
    {
        /// <summary>
        /// RFCExtenion of 6086
        /// </summary>
        /// <param name="itsParser"></param>
        public RFC6086ParserExtension(SIP3261Parser itsParser) : base(itsParser) { }

        /// <summary>
        /// RFC number: 6086
        /// </summary>
        public override int RFCNumber
        {
            // Callers look the extension up by this number, so it has to stay 6086 for the INFO
            // method to be found.
            get { return 6086; }
        }
        /// <summary>
        /// sign for 6086 extension. there's no new extension header
        /// </summary>
        /// <param name="headerName"></param>
        /// <returns></returns>
        public override AbstractExtensionHeader ParseExtensionHeader(string headerName){return null;}
        /// <summary>
        /// To parse INFO method as 6086
        /// </summary>
        /// <returns></returns>
        public override Method ParseExtensionMethod()
        {
            // Only the INFO token is tried here; returning null leaves the text for other
            // extensions or for the base parser to report as unknown.
            if (SIPParser.PString("INFO")) return new Method("INFO");
            return null;
        }
    }
}
