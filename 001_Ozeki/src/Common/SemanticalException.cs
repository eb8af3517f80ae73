using System;

namespace Ozeki.Common
{
    /// <summary>
    /// The text follows the grammar but a value is not allowed, for example an unknown type name.
    /// Parsers may recover from it, unlike from a ParseException.
    /// </summary>
    public class SemanticalException : Exception
    {
        public SemanticalException(string message)
            : base(message)
        {
        }

        public SemanticalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SemanticalException(string message, string data, int idx)
            : base(message + " (at " + idx + " in: " + data + ")")
        {
        }
    }
}
