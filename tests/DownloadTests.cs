/*
 * Drives the in-process phone shared by the Phone collection to check the file download and file
 * save services. A test either types a download command or starts the save service with an intent.
 * It then waits for the notification and log lines the phone prints, and finally checks the
 * written file under the phone's data folder. Downloads come from a small loopback HTTP server
 * inside the test, so no outside network is used.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The background services that download and save files, with their notifications.
    /// </summary>
    [Collection("Phone")]
    public class DownloadTests
    {
        /// <summary>
        /// One phone is shared by every test in the collection, so each test waits only for lines
        /// printed after its own mark.
        /// </summary>
        readonly DevicePhone _phone;

        public DownloadTests(DevicePhone phone)
        {
            _phone = phone;
        }

        [Fact]
        public void DownloadIntentFetchesTheFileIntoTheFolder()
        {
            var body = Encoding.UTF8.GetBytes("quarterly numbers");
            using (var server = new LoopbackServer("/files/q%20report.txt", body))
            {
                // The path holds an encoded space; the file is saved with it decoded, as "q
                // report.txt".
                var mark = _phone.Type($"download {server.Url}/files/q%20report.txt Documents");
                _phone.WaitFor(@"^Notification 4: q report\.txt \| Downloading file\.\.\.$", mark);
                // 17 bytes is the length of "quarterly numbers".
                _phone.WaitFor(@"^Download: q report\.txt \| Downloaded from EvreLin \| .* \(17 bytes, text/plain\)$", mark);
                // 17 bytes is about 0.0166 KB, shown rounded to 0.02; either decimal separator is
                // accepted so the machine's culture does not matter.
                _phone.WaitFor(@"^Notification 6: q report\.txt \| File downloaded • 0[.,]02 KB$", mark);
            }
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(_phone.DataDir, "Documents", "q report.txt")));
        }

        [Fact]
        public void DownloadOfAMissingFileFails()
        {
            using (var server = new LoopbackServer("/files/there.txt", new byte[1]))
            {
                // The server serves only there.txt, so this request gets a 404.
                var mark = _phone.Type($"download {server.Url}/files/gone.txt");
                _phone.WaitFor(@"^Notification 6: gone\.txt \| Download failed$", mark);
            }
        }

        [Fact]
        public void SaveIntentWritesTheDataIntoDownloads()
        {
            var data = Encoding.UTF8.GetBytes("saved by the GUI");
            // No command is typed here, so the mark is taken before the service is started.
            var mark = _phone.Mark;
            var context = Application.Context;
            context.StartService(new Intent(context, typeof(OzBackgroundServiceFileSave)).PutExtra("file_name", "notes.txt").PutExtra("data", data));
            _phone.WaitFor(@"^Notification 4: notes\.txt \| Saving file\.\.\.$", mark);
            _phone.WaitFor(@"^Notification 6: notes\.txt \| File saved • 0[.,]02 KB$", mark);
            // Saves land in the Download folder, not in a folder named by the caller as downloads
            // are.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_phone.DataDir, "Download", "notes.txt")));
        }

        /// <summary>
        /// An HTTP server on 127.0.0.1 that serves one path (404 for any other).
        /// </summary>
        sealed class LoopbackServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which is read back below to build the URL.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public LoopbackServer(string path, byte[] body)
            {
                _listener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    try
                    {
                        // Clients are answered one at a time until Dispose stops the listener,
                        // which makes AcceptTcpClient throw a SocketException that ends the
                        // thread.
                        while (true)
                        {
                            using (var client = _listener.AcceptTcpClient())
                                answer(client.GetStream(), path, body);
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
            }

            public string Url { get; }

            static void answer(NetworkStream stream, string path, byte[] body)
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // The second token of the request line is compared exactly, so the path must match
                // in its encoded form.
                var found = reader.ReadLine().Split(' ')[1] == path;
                // Headers are read and ignored up to the blank line that ends them.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                var length = found ? body.Length : 0;
                // Content-Length and Connection: close tell the client where the body ends; a 404
                // is sent with an empty body.
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Length: {length}\r\nConnection: close\r\n\r\n"));
                stream.Write(body, 0, length);
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }
    }
}
