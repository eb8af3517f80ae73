namespace Ozeki.VoIP
{
    /// <summary>
    /// Converts keypad event codes (DtmfNamedEvents) to and from the characters of SIP INFO
    /// bodies: "0"-"9", "*", "#" and "A"-"D".
    /// </summary>
    public static class DtmfNamedEventConverter
    {
        private const string Characters = "0123456789*#ABCD";

        /// <summary>
        /// Letters match in either case; anything else gives -1.
        /// </summary>
        public static int SignalFromString(string value)
        {
            if (value == null || value.Length != 1)
                return -1;
            return Characters.IndexOf(char.ToUpperInvariant(value[0]));
        }

        /// <summary>
        /// A code outside 0-15 is written as its number.
        /// </summary>
        public static string DtmfNamedEventsToString(int signal)
        {
            if (signal < 0 || signal >= Characters.Length)
                return signal.ToString();
            return Characters[signal].ToString();
        }
    }
}
