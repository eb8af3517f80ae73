// Stand-in for the phone: plays Android's part in starting the app and reads device commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Device
{
    public static class Program
    {
        const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// The device commands by name; each gets the words after its name. A part adds its command
        /// with one line here and a method below.
        /// </summary>
        static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>
        {
            { "network", Network },
            { "boot", Boot },
            { "download", Download },
        };

        public static int Main(string[] args)
        {
            int code = Run(args, Console.In);
            // Threads the app leaves running (the kernel's) must not keep the phone switched on.
            Environment.Exit(code);
            return code;
        }

        /// <summary>
        /// Starts the phone with its options, launches the app, reads one command per line until
        /// "quit" (or the end of input), then stops the app. Returns the exit code.
        /// </summary>
        public static int Run(string[] args, TextReader input)
        {
            string data = "device-data";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--mic" && i + 1 < args.Length)
                    DeviceHost.Microphone = Path.GetFullPath(args[++i]);
                else
                {
                    Console.Error.WriteLine("usage: Device [--data <folder>] [--mic <wav>]");
                    return 2;
                }
            }

            DeviceHost.DataDir = Path.GetFullPath(data);
            // The app's files folder, where .NET's ApplicationData (".config") lies, as on Android.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(DeviceHost.DataDir, "files", ".config")).FullName);
            Directory.CreateDirectory(Path.Combine(DeviceHost.DataDir, Android.OS.Environment.DirectoryDownloads));
            Directory.CreateDirectory(Path.Combine(DeviceHost.DataDir, Android.OS.Environment.DirectoryDocuments));

            var launcher = findLauncher();
            readManifest(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"), launcher);
            DeviceHost.SetNetwork("wifi");
            // The battery's state is sticky from boot, as on a phone.
            Android.OS.BatteryManager.Report(80, 0);

            if (launcher == null)
                Console.WriteLine("No launcher activity found");
            else
            {
                DeviceHost.Launch(launcher);
                // Commands typed ahead (a script on standard input) wait until the app's kernel
                // has started, as a user waits for the app; at most a minute.
                for (int i = 0; i < 600 && Ozeki.BootLoader.BootState != Ozeki.BootLoader.BootLoaderState.Started; i++)
                    System.Threading.Thread.Sleep(100);
            }

            string line;
            while ((line = input.ReadLine()) != null)
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit")
                    break;

                if (Commands.TryGetValue(words[0], out var command))
                    command(words.Skip(1).ToArray());
                else if (!SmsCommands.Handle(words[0], words.Skip(1).ToArray()) && !SensorCommands.Handle(words[0], words.Skip(1).ToArray())
                    && !CameraCommands.Handle(words[0], words.Skip(1).ToArray()))
                    Console.WriteLine("unknown command");
            }

            DeviceHost.Shutdown();
            return 0;
        }

        /// <summary>
        /// network &lt;wifi|mobile|none&gt;: sets the device's network and sends CONNECTIVITY_CHANGE.
        /// </summary>
        static void Network(string[] args)
        {
            if (args.Length != 1 || !new[] { "wifi", "mobile", "none" }.Contains(args[0]))
            {
                Console.WriteLine("usage: network <wifi|mobile|none>");
                return;
            }
            DeviceHost.SetNetwork(args[0]);
        }

        /// <summary>
        /// boot: sends BOOT_COMPLETED (to the receivers declared for it).
        /// </summary>
        static void Boot(string[] args)
        {
            DeviceHost.SendBroadcast(new Intent(Intent.ActionBootCompleted));
        }

        /// <summary>
        /// download &lt;url&gt; [folder]: sends the app's download service the intent that fetches the
        /// URL into the folder (under the phone's storage; default: its Download folder), as a
        /// download link of the GUI does.
        /// </summary>
        static void Download(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("usage: download <url> [folder]");
                return;
            }
            var intent = new Intent(Application.Context, typeof(Ozeki.Droid.OzBackgroundServiceFileDownload));
            intent.PutExtra("url", args[0]);
            if (args.Length == 2)
                intent.PutExtra("dir", Path.Combine(DeviceHost.DataDir, args[1]));
            Application.Context.StartService(intent);
        }

        /// <summary>
        /// The activity of the app (LanviZo) marked [Activity(MainLauncher = true)].
        /// </summary>
        static Type findLauncher()
        {
            return Assembly.Load("LanviZo").GetTypes().FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        /// <summary>
        /// The package name and the &lt;uses-permission&gt; lines. Without a manifest every requested
        /// permission is granted and the package is named after the launcher's namespace.
        /// </summary>
        static void readManifest(string file, Type launcher)
        {
            if (!File.Exists(file))
            {
                DeviceHost.ManifestPermissions = null;
                DeviceHost.PackageName = launcher?.Namespace?.ToLowerInvariant() ?? "app";
                return;
            }

            var manifest = XDocument.Load(file).Root;
            DeviceHost.PackageName = (string)manifest.Attribute("package");
            DeviceHost.ManifestPermissions = manifest.Elements("uses-permission")
                .Select(e => (string)e.Attribute(XName.Get("name", AndroidNamespace)))
                .ToList();
        }
    }
}
