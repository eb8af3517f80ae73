/*
 * Name/value pair for a SIP header, with equality based on its values.
 */
using System;

namespace Ozeki.VoIP
{
    public class SIPHeader
    {
        public string HeaderName { get; private set; }

        /// <summary>
        /// Value pair of the header.
        /// </summary>
        public string Value { get; set; }

        public SIPHeader(string headerName, string value)
        {
            HeaderName = headerName;
            // A null value at construction raises ArgumentException.
            if (value == null) throw new ArgumentException("Value cannot be null");
            Value = value;
        }

        public override bool Equals(object obj)
        {
            var compareTo = obj as SIPHeader;
            if (compareTo == null) return false;

            // Name and value both compare with case, so headers named 'Subject' and 'subject' are
            // not equal.
            if (!HeaderName.Equals(compareTo.HeaderName)) return false;
            if (!Value.Equals(compareTo.Value)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return HeaderName.GetHashCode() + Value.GetHashCode();
        }
    }
}
