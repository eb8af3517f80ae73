// Stand-in for the Android API: Android.OS.Process. Killing a process ends the emulated process
// (its services and loopers), never the .NET process.
using Android.Runtime;

namespace Android.OS
{
    public static class Process
    {
        public static int MyPid()
        {
            return DeviceHost.CurrentProcess.Pid;
        }

        public static void KillProcess(int pid)
        {
            DeviceHost.KillProcess(pid);
        }
    }
}
