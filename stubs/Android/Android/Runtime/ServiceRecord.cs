// Stand-in for the phone's side (not an Android API): a running service and its bound clients.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Runtime
{
    internal sealed class ServiceRecord
    {
        public ServiceRecord(Type type, ProcessRecord process, ComponentName component)
        {
            Type = type;
            Process = process;
            Component = component;
        }

        public Type Type { get; }

        public ProcessRecord Process { get; }

        public ComponentName Component { get; }

        public Service Instance { get; set; }

        public bool Started { get; set; }

        public int LastStartId { get; set; }

        public bool Bound { get; set; }

        public IBinder Binder { get; set; }

        public List<(IServiceConnection Connection, Looper Looper)> Connections { get; } = new List<(IServiceConnection, Looper)>();
    }
}
