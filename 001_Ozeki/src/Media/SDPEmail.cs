namespace Ozeki.Media
{
    using System;
    using System.Linq;
    using Ozeki.Common;

    /// <summary>
    /// This field contains all email related information.
    /// </summary>
    /// <see cref="http://tools.ietf.org/html/rfc4566#section-5.6"/>
    public class SDPEmail : SDPField
    {
        /// <summary>
        /// Gets the free text information about the recordings.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the username included in this email.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// Gets the email domain.
        /// </summary>
        public string Domain { get; private set; }

        private static void ParseEmail(string email, out string username, out string domain)
        {
            if (!email.Contains('@'))
            {
                throw new SemanticalException("The given string is not an email address, missing @ separator!");
            }

            var components = email.Split(new char[] { '@' });

            if (components.Length != 2)
            {
                throw new SemanticalException("The given string is not an email address. Multiple @ separators are presented!");
            }

            username = components[0];
            domain = components[1];
        }

        public SDPEmail()
        {
        }

        public SDPEmail(string email, string freeText)
        {
            string emailUsername;
            string emailDomain;
            ParseEmail(email, out emailUsername, out emailDomain);

            Username = emailUsername;
            Domain = emailDomain;
            Description = freeText;
        }

        public SDPEmail(string email) : this(email, null)
        {
        }

        public override string PrintSDPData()
        {
            // The description is wrapped in parentheses only when one is present, so a null
            // description prints "e=user@host".
            if (string.IsNullOrEmpty(Description))
            {
                return "e=" + Username + "@" + Domain + "\r\n";
            }

            return "e=" + Username + "@" + Domain + " (" + Description + ")\r\n";
        }

        public override bool Equals(object obj)
        {
            SDPEmail email = obj as SDPEmail;
            if (email == null)
            {
                return false;
            }

            if(Description != email.Description)
            {
                return false;
            }

            if(Username != email.Username)
            {
                return false;
            }

            if(Domain != email.Domain)
            {
                return false;
            }

            return true;
        }
    }
}
