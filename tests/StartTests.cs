/*
 * Starts the built Device.dll as its own dotnet process with a fresh data folder and reads its
 * output. Once the admin username line appears, it sends "quit", then expects exit code 0 and the
 * start and stop lines in the output. It ends by checking the service config file written under
 * the data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's start as the phone runs it: the start command's own process, with its output.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void PhoneStartsTheAppAndKernelAndQuitStopsIt()
        {
            // A new temporary folder each run, so nothing saved by an earlier start is read back.
            var data = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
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
                    // The output event runs on another thread than the assertions; the lock keeps
                    // the builder consistent, and the null Data sent at end of stream is added as
                    // an empty line.
                    lock (output)
                        output.AppendLine(e.Data);
                    if (e.Data != null && e.Data.StartsWith("I/Ozeki_ServiceStarter: Username: admin"))
                        started.Set();
                };
                device.BeginOutputReadLine();
                // The collected output is the failure message, so a start that hangs shows how far
                // it got.
                Assert.True(started.Wait(60000), output.ToString());
                device.StandardInput.WriteLine("quit");
                Assert.True(device.WaitForExit(60000));
                // The parameterless WaitForExit also waits for the redirected output to be read to
                // its end, which the timed overload does not ensure, so the text checked below is
                // complete.
                device.WaitForExit();
                Assert.Equal(0, device.ExitCode);
            }

            var text = output.ToString();
            Assert.Contains("Allowed android.permission.FOREGROUND_SERVICE", text);
            Assert.Contains("D/Ozeki_KernelService: OnStartCommand", text);
            Assert.Contains("Loader Loader_Android: creating features", text);
            Assert.Contains("Starting feature OzFeatureBrowser", text);
            // The password in the notification is matched as any six characters that are not
            // whitespace.
            Assert.Matches(@"Notification 2: EvreLin \| Username: admin • Password: \S{6} \| http://", text);
            Assert.Contains("EvreLin service: Started", text);
            Assert.Contains("D/Ozeki_KernelService: Bootloader stop completed", text);

            // The admin's password is kept as the notification shows it, in the service's config.
            Assert.True(File.Exists(Path.Combine(data, "Ozeki", "Data", "AndroidServiceConfig")));
        }
    }
}
