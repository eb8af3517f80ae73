using System;

namespace Ozeki.Common
{
    /// <summary>
    /// The text does not follow the grammar: an expected token is missing at the given position.
    /// </summary>
    public class ParseException : Exception
    {
        public ParseException(string message, string data, int idx)
            : base(message + " (at " + idx + " in: " + data + ")")
        {
        }
    }
}
