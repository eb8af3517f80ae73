/*
 * Joins priority, header and message text into one syslog line.
 */
namespace Ozeki.Common
{
    internal class SysLogMessage
    {
        private readonly SysPriority pri;
        private readonly SysHeader header;
        private readonly SysMessage msg;

        public SysLogMessage(SysPriority pri, SysHeader header, SysMessage msg)
        {
            this.pri = pri;
            this.header = header;
            this.msg = msg;
        }

        public override string ToString()
        {
            // No space follows the priority and one precedes the text, e.g. "<14>Jan 05 03:04:05
            // host text".
            return string.Format("{0}{1} {2}", pri, header, msg);
        }
    }
}
