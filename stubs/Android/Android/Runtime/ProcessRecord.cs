// Stand-in for the phone's side (not an Android API): an emulated app process with its main looper.
using Android.OS;

namespace Android.Runtime
{
    internal sealed class ProcessRecord
    {
        public ProcessRecord(string name, int pid)
        {
            Name = name;
            Pid = pid;
            MainLooper = new Looper(this);
        }

        public string Name { get; }

        public int Pid { get; }

        public Looper MainLooper { get; }

        public bool Alive { get; set; } = true;
    }
}
