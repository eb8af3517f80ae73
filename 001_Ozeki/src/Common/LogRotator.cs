/*
 * Writes each log message as a line into numbered files log1.txt, log2.txt and so on inside one
 * directory, moving to the next number once the current file reaches 4 MiB. The constructor picks
 * which file to resume, Append checks the size before each write, and Close ends the current file.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki.Common
{
    internal class LogRotator : ILogger
    {
        private StreamWriter stream;
        private int number;
        private readonly string logDirectory;
        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304 bytes per file; a file can pass this by up to one message,
        /// since the size is checked before writing.
        /// </summary>
        private const int MaxLength = 1024 * 1024 * 4;

        public LogRotator(string logDirectory)
        {
            this.logDirectory = logDirectory;
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            // The newest file by creation time, not the highest number, decides where logging
            // resumes.
            var files = new DirectoryInfo(logDirectory).GetFiles("log*.txt").OrderBy(logFile => logFile.CreationTime);
            number = 1;
            if (files.Count() > 0)
            {
                var file = files.Last();
                FilePath = file.FullName;
                string fileName = Path.GetFileNameWithoutExtension(FilePath);
                if (fileName != null)
                {
                    string suffix = fileName.Substring(3, fileName.Length - 3);
                    // The part of the name after the "log" prefix must parse as a number; a failed
                    // parse leaves number at 0, so log0.txt is created. Example: log7.txt over the
                    // limit leads to log8.txt.
                    if (int.TryParse(suffix, out number))
                    {
                        if (file.Length > MaxLength)
                        {
                            number++;
                            CreateLogFile();
                        }
                        else
                            stream = File.AppendText(FilePath);
                    }
                    else
                        CreateLogFile();
                }
                else
                    CreateLogFile();
            }
            else
                CreateLogFile();
        }

        private void CreateLogFile()
        {
            FilePath = Path.Combine(logDirectory, string.Format("log{0}.txt", number));
            stream = File.CreateText(FilePath);
        }

        public void Close()
        {
            try
            {
                stream.Close();
            }
            catch (Exception)
            {
                //Here we could not care less about what happened
            }
        }

        public string FilePath { get; private set; }

        public void Append(LogEvent logEvent)
        {
            // Flushing after each line keeps BaseStream.Length equal to the bytes written, so this
            // check sees the current file size.
            if (stream.BaseStream.Length < MaxLength)
            {
                stream.WriteLine(logEvent.Message);
                stream.Flush();
            }
            else
            {
                stream.Close();
                number++;
                CreateLogFile();
                stream.WriteLine(logEvent.Message);
                stream.Flush();
            }
        }
    }
}
