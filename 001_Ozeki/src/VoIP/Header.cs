namespace Ozeki.VoIP
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class Header : ISIPMessagePart
    {
        /// <summary>
        /// 
        /// </summary>
        public abstract HeaderType HeaderType { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract string SIPStringPart();

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract Header Clone();
    }
}
