/*
 * An Android launcher activity and a service declared to run in its own ":OzekiService" process,
 * each naming the other's type through overrides. The activity's OnPermissionsGranted2 starts
 * logging and initializes ProgramSettings10, while the service starts the kernel by calling
 * Program.Main.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;

using Ozeki;
using Ozeki.Droid;

using Xamarin.Essentials;

namespace LanviZo
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme",
        LaunchMode = LaunchMode.SingleTop, MainLauncher = true,
        Icon = "@mipmap/square", ScreenOrientation = ScreenOrientation.Portrait,
        ResizeableActivity = false)]
    public class MainActivity : OzServiceStarterActivity
    {
        protected override string ProductName => "EvreLin";

        protected override Type KernelServiceType => typeof(OzAlarmService);

        protected override void OnPermissionsGranted2()
        {
            OzLog.StartLogging("AlarmMainActivity");
            ProgramSettings10.Init();
        }
    }

    // NOTE: '/process' attribute in ServiceAttribute is important cause it causes the graphic interface to separate from service class
    [Service(Process = ":OzekiService", Exported = true, DirectBootAware = true)]
    class OzAlarmService : OzKernelService
    {
        protected override Type StarterActivityType => typeof(MainActivity);

        /// <summary>
        /// The constructor runs inside the separate service process, so that process starts its own
        /// log under a distinct name.
        /// </summary>
        public OzAlarmService()
        {
            OzLog.StartLogging("AlarmKernelService");
        }

        /// <summary>
        /// "/run" is the only argument passed to Program.Main here.
        /// </summary>
        protected override void StartKernel() => Program.Main(new string[] { "/run" });
    }
}
