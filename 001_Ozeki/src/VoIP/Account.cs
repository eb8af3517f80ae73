/*
 * Holds a SIP account's display name, user name and host with port, and turns it into a SIPAddress
 * through the AccountEx extension.
 */
using System;

namespace Ozeki.VoIP
{
    public class Account
    {
        public string DisplayName { get; private set; }
        public string UserName { get; private set; }
        public string HostName { get; private set; }

        /// <summary>
        /// A null user name becomes an empty string, and a domain without a colon gets port 5060,
        /// so "host" becomes "host:5060" while "host:5070" is kept.
        /// </summary>
        public Account(string displayName, string userName, string domain)
        {
            DisplayName = displayName;
            this.UserName = userName == null ? "" : userName;
            HostName = domain;
            if (!HostName.Contains(":")) { HostName = HostName + ":5060"; }
        }

        public Account(string displayName, string userName, string domain, int port)
        {
            DisplayName = displayName;
            this.UserName = userName == null ? "" : userName;
            // The port is appended only when the domain has no colon, so a port already in the
            // domain wins over the argument.
            HostName = domain.Contains(":") ? domain : domain + ":" + port;
        }


        /// <summary>
        /// Gives user@host:port, for example "100@host:5060".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}@{1}", UserName, HostName);
        }
    }

    public static class AccountEx
    {
        public static SIPAddress ToSIPAddress(this Account account)
        {
            return new SIPAddress(account.DisplayName, account.UserName, account.HostName);
        }
    }
}
