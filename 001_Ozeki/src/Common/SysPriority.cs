/*
 * Builds the syslog priority field in angle brackets.
 */
namespace Ozeki.Common
{
    internal class SysPriority
    {
        private readonly LogLevel severity;
        private readonly SysFacility facility;

        public SysPriority(SysFacility facility, LogLevel severity)
        {
            this.facility = facility;
            this.severity = severity;
        }

        public override string ToString()
        {
            // Facility times 8 plus the severity's numeric value; e.g. values 1 and 6 give <14>.
            return string.Format("<{0}>", (int)facility * 8 + (int)severity);
        }
    }
}
