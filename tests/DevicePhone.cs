using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One phone for the tests of the "Phone" collection: the device program runs the app in this
    /// process (its static state allows one run per process). Tests type commands and wait for what
    /// the phone prints.
    /// </summary>
    public sealed class DevicePhone : IDisposable
    {
        readonly BlockingCollection<string> _commands = new BlockingCollection<string>();
        readonly List<string> _lines = new List<string>();
        readonly Thread _device;

        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));

        public DevicePhone()
        {
            Console.SetOut(new LineWriter(this));
            _device = new Thread(() => Device.Program.Run(new[] { "--data", DataDir }, new CommandReader(_commands))) { IsBackground = true };
            _device.Start();
            WaitFor("I/Ozeki_ServiceStarter: Username: admin", 0);
        }

        /// <summary>
        /// The number of lines printed so far; WaitFor looks at the lines after it.
        /// </summary>
        public int Mark
        {
            get { lock (_lines) return _lines.Count; }
        }

        /// <summary>
        /// Types a command and gives the mark before it.
        /// </summary>
        public int Type(string command)
        {
            var mark = Mark;
            _commands.Add(command);
            return mark;
        }

        /// <summary>
        /// The first line after the mark that matches the pattern; fails after the timeout.
        /// </summary>
        public string WaitFor(string pattern, int mark, int timeoutMs = 20000)
        {
            var regex = new Regex(pattern);
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_lines)
            {
                for (int i = mark; ; i++)
                {
                    while (i >= _lines.Count)
                    {
                        var left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(_lines, left))
                            Assert.Fail("no line matching " + pattern + " in:\n" + string.Join("\n", _lines.GetRange(mark, _lines.Count - mark)));
                    }
                    if (regex.IsMatch(_lines[i]))
                        return _lines[i];
                }
            }
        }

        public void Dispose()
        {
            _commands.Add("quit");
            _device.Join(60000);
        }

        void Add(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
                Monitor.PulseAll(_lines);
            }
        }

        sealed class LineWriter : TextWriter
        {
            readonly DevicePhone _phone;
            readonly StringBuilder _line = new StringBuilder();

            public LineWriter(DevicePhone phone)
            {
                _phone = phone;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (_line)
                {
                    if (value == '\n')
                    {
                        _phone.Add(_line.ToString().TrimEnd('\r'));
                        _line.Clear();
                    }
                    else
                        _line.Append(value);
                }
            }
        }

        sealed class CommandReader : TextReader
        {
            readonly BlockingCollection<string> _commands;

            public CommandReader(BlockingCollection<string> commands)
            {
                _commands = commands;
            }

            public override string ReadLine() => _commands.Take();
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<DevicePhone>
    {
    }
}
