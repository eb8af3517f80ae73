/*
 * Reads an identifier for the CPU from /proc/cpuinfo. It takes the first line starting with
 * Serial, otherwise model name, otherwise Hardware.
 */
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The CPU's serial number (or, without one, its model) from /proc/cpuinfo.
    /// </summary>
    public class OzHardwareID_Linux_CPU : OzHardwareID
    {
        public OzHardwareID_Linux_CPU()
        {
            BetuKod = OzHardwareIDLetter.CPU;
        }

        public override string GetHardwareIDString()
        {
            try
            {
                var lines = File.ReadAllLines("/proc/cpuinfo");
                var line = lines.FirstOrDefault(l => l.StartsWith("Serial"))
                    ?? lines.FirstOrDefault(l => l.StartsWith("model name"))
                    ?? lines.FirstOrDefault(l => l.StartsWith("Hardware"));
                // The value is the text after the first colon, trimmed. A line with no colon is
                // returned whole, because IndexOf gives -1. With no matching line, or an
                // IOException, the result is empty.
                return line == null ? string.Empty : line.Substring(line.IndexOf(':') + 1).Trim();
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }
    }
}
