/*
 * Formats a host name and timestamp into a single header string, e.g. "Mar 05 14:07:09 web1".
 */
using System;

namespace Ozeki.Common
{
    internal class SysHeader
    {
        private DateTime timeStamp;
        private readonly string hostName;

        public SysHeader(string hostName)
        {
            this.hostName = hostName;
        }

        public SysHeader(string hostName, DateTime timeStamp)
            : this(hostName)
        {
            this.timeStamp = timeStamp;
        }

        public override string ToString()
        {
            // Built with only a host name, timeStamp stays DateTime.MinValue and prints "Jan 01
            // 00:00:00"; MMM takes month names from the current culture.
            return string.Format("{0} {1}", timeStamp.ToString("MMM dd HH:mm:ss"), hostName);
        }
    }
}
