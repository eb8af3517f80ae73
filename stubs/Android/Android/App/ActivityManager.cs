// Stand-in for the Android API: Android.App.ActivityManager, with the machine's real memory figures.
using System;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager()
        {
        }

        /// <summary>
        /// Total and available memory from /proc/meminfo (or the .NET runtime's view where that file
        /// is missing); low memory below a threshold of a sixteenth of the total.
        /// </summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            long total = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            long available = total - GC.GetGCMemoryInfo().MemoryLoadBytes;
            if (File.Exists("/proc/meminfo"))
            {
                foreach (var line in File.ReadAllLines("/proc/meminfo"))
                {
                    var parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                        continue;
                    if (parts[0] == "MemTotal")
                        total = long.Parse(parts[1]) * 1024;
                    else if (parts[0] == "MemAvailable")
                        available = long.Parse(parts[1]) * 1024;
                }
            }

            outInfo.TotalMem = total;
            outInfo.AvailMem = available;
            // This stub sets the threshold to a sixteenth of total memory, whereas Android reports
            // the system's own low-memory level.
            outInfo.Threshold = total / 16;
            outInfo.LowMemory = available < outInfo.Threshold;
        }

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            var process = DeviceHost.CurrentProcess;
            outState.ProcessName = process.Name;
            outState.Pid = process.Pid;
            // In this stub, Importance is fixed at 100 and the reason code and trim level stay
            // zero, whereas Android reports the process's real state.
            outState.Importance = 100;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; set; }

            public long AvailMem { get; set; }

            public bool LowMemory { get; set; }

            public long Threshold { get; set; }
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public string ProcessName { get; set; }

            public int Importance { get; set; }

            public int ImportanceReasonCode { get; set; }

            public int LastTrimLevel { get; set; }

            public int Pid { get; set; }
        }
    }
}
