using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's start as the phone runs it: the start command's own process, with its output.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Starts the phone on the data folder, types the commands once the app has started, then
        /// quit; gives what it printed.
        /// </summary>
        static string RunPhone(string data, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Device.dll")}\" --data \"{data}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            var output = new StringBuilder();
            var started = new ManualResetEventSlim();
            using (var device = Process.Start(start))
            {
                device.OutputDataReceived += (s, e) =>
                {
                    lock (output)
                        output.AppendLine(e.Data);
                    if (e.Data != null && e.Data.StartsWith("I/Ozeki_ServiceStarter: Username: admin"))
                        started.Set();
                };
                device.BeginOutputReadLine();
                bool ready = started.Wait(60000);
                lock (output)
                    Assert.True(ready, output.ToString());
                foreach (var command in commands.Append("quit"))
                    device.StandardInput.WriteLine(command);
                Assert.True(device.WaitForExit(60000));
                device.WaitForExit();
                Assert.Equal(0, device.ExitCode);
            }
            return output.ToString();
        }

        [Fact]
        public void PhoneStartsTheAppAndKernelAndQuitStopsIt()
        {
            var data = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            var text = RunPhone(data);

            Assert.Contains("Allowed android.permission.FOREGROUND_SERVICE", text);
            Assert.Contains("D/Ozeki_KernelService: OnStartCommand", text);
            Assert.Contains("Loader Loader_Android: creating features", text);
            Assert.Contains("Starting feature OzFeatureBrowser", text);
            Assert.Matches(@"Notification 2: EvreLin \| Username: admin • Password: \S{6} \| http://", text);
            Assert.Contains("EvreLin service: Started", text);
            Assert.Contains("D/Ozeki_KernelService: Bootloader stop completed", text);

            // The admin's password is kept as the notification shows it, in the service's config.
            Assert.True(File.Exists(Path.Combine(data, "Ozeki", "Data", "AndroidServiceConfig")));
        }

        [Fact]
        public void ConnectionSettingsChangedInTheGuiAreInForceAfterARestart()
        {
            var data = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            var first = RunPhone(data, "config LightSensor1 ConnectOnStartup true", "config SIM1 WaitForDeliveryReport false");
            Assert.Contains("config: LightSensor1 ConnectOnStartup: True", first);
            Assert.DoesNotContain("[LightSensor1] Connected", first);

            var second = RunPhone(data, "config SIM1", "list");
            Assert.Contains("[LightSensor1] Connected", second);
            Assert.Contains("WaitForDeliveryReport (Wait for delivery reports): False", second);
            // The saved connections are found again: one SMS connection per SIM card.
            Assert.Single(Regex.Matches(second, @"^SIM1 \(SMS Android\): CONNECTED", RegexOptions.Multiline));
            Assert.Single(Regex.Matches(second, @"^SIM2 \(SMS Android\): CONNECTED", RegexOptions.Multiline));
        }
    }
}
