using System;
using System.IO;

namespace Ozeki.Common
{
    /// <summary>
    /// Ozeki.Common.FileLogger writes a log message to a file. 
    /// </summary>
    internal class FileLogger : ILogger
    {
        private readonly StreamWriter stream;
        private bool closed;

        /// <summary>
        /// Creates an instance of Ozeki.Common.FileLogger.
        /// </summary>
        /// <param name="path">Where to save the log messages.</param>
        public FileLogger(string path) : this(path, false)
        {

        }

        /// <summary>
        /// Creates an instance of Ozeki.Common.FileLogger.
        /// </summary>
        /// <param name="path">Where to save the log messages.</param>
        /// <param name="append">Sets if logs will be continued or will be written from the beggining.</param>
        public FileLogger(string path, bool append)
        {
            if (path == null) throw new ArgumentException("path cannot be null");
            string directory = Path.GetDirectoryName(path);
            // Path.GetDirectoryName returns null for a root path such as "C:\", which names no
            // file to write.
            if (directory == null) throw new ArgumentException("Invalid path given");
            // An empty directory means a bare file name relative to the working directory;
            // Directory.CreateDirectory throws on an empty string, so it is skipped.
            if (!Directory.Exists(directory) && !String.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if(File.Exists(path))
            {
                if(append)
                {
                    stream = File.AppendText(path);
                }
                else
                {
                    // FileMode.Create truncates the old content; FileShare.Read lets other
                    // processes read the log while it is open.
                    var fileMode = FileMode.Create;
                    var fileStream = new FileStream(path, fileMode, FileAccess.Write, FileShare.Read);
                    stream = new StreamWriter(fileStream);
                }
            }
            else
            {
                // The append flag has no effect here because the file does not exist yet.
                var fileMode = FileMode.Create;
                var fileStream = new FileStream(path, fileMode, FileAccess.Write, FileShare.Read);
                stream = new StreamWriter(fileStream);
            }
        }

        /// <summary>
        /// Closes the FileLogger.
        /// </summary>
        public void Close()
        {
            try
            {
                if (!closed)
                {
                    // Marked closed before closing, so a Close that throws is not retried and a
                    // second call does nothing.
                    closed = true;
                    stream.Close();
                }
            }
            catch (Exception)
            {
                //Here we could not care less about what happened
            }
        }

        /// <summary>
        /// Appends log event.
        /// </summary>
        /// <param name="logEvent">Log event to be appended.</param>
        public void Append(LogEvent logEvent)
        {
            stream.WriteLine(logEvent.Message);
            // Flushing every line puts each message on disk at once, so nothing written is lost if
            // the process ends without Close.
            stream.Flush();
        }
    }
}
