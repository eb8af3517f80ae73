using System;
using System.IO;
using Xamarin.Essentials;
using Android.Util;

namespace Ozeki.Droid
{
    /// <summary>
    /// Static logger that mirrors every entry to logcat and, when the "SaveLogToStorage" preference
    /// is set, appends it to a monthly text file.
    /// </summary>
    public static class OzLog
    {
        private const string LOG_TAG = "Ozeki_Log";
        private static string _logSource;
        private static string _currentMonth;
        private static string _currentPath;
        private static bool _saveLogToStorage;
        private static bool _loggingEnabled;

        /// <summary>
        /// Start logging to file
        /// </summary>
        public static void StartLogging(string logSource)
        {
            // The source name becomes part of the file name, so each source writes its own monthly
            // file.
            _logSource = logSource;

            // The preference is read only here, so changing it later has no effect until
            // StartLogging is called again.
            _saveLogToStorage = Preferences.Get("SaveLogToStorage", false);
            _loggingEnabled = true;
        }
        /// <summary>
        /// Wrap: Android.Util.Log.Debug
        /// </summary>
        public static void Debug(string tag, string msg)
        {
            Log.Debug(tag, msg);
            saveLogToStorage("DEBU", tag, msg);
        }
        /// <summary>
        /// Wrap: Android.Util.Log.Error
        /// </summary>
        public static void Error(string tag, string msg)
        {
            Log.Error(tag, msg);
            saveLogToStorage("ERRO", tag, msg);
        }
        /// <summary>
        /// Wrap: Android.Util.Log.Info
        /// </summary>
        public static void Info(string tag, string msg)
        {
            
            Log.Info(tag, msg);
            saveLogToStorage("INFO", tag, msg);
        }
        /// <summary>
        /// Wrap: Android.Util.Log.Verbose
        /// </summary>
        public static void Verbose(string tag, string msg)
        {
            Log.Verbose(tag, msg);
            saveLogToStorage("VERB", tag, msg);
        }
        /// <summary>
        /// Wrap: Android.Util.Log.Warn
        /// </summary>
        public static void Warn(string tag, string msg)
        {
            Log.Warn(tag, msg);
            saveLogToStorage("WARN", tag, msg);
        }
        /// <summary>
        /// Wrap: Android.Util.Log.Wtf
        /// </summary>
        public static void Wtf(string tag, string msg)
        {
            
            Log.Wtf(tag, msg);
            saveLogToStorage("WTF ", tag, msg);
        }

        /// <summary>
        /// Save the log entry into a file if _saveLogToStorage is enabled and _loggingEnabled is true.
        /// </summary>
        private static void saveLogToStorage(string logType, string tag, string msg)
        {
            // Logcat output above always happens; file output needs both StartLogging and the
            // preference, and stays off for good once a write fails.
            if (!_saveLogToStorage || !_loggingEnabled)
                return;      
           
            try
            {
                // Timestamp uses the current culture's default format, so the layout of lines
                // varies with device locale.
                string log = String.Format("{0} {1} {2}: {3}", DateTime.Now.ToString(), logType, tag, msg);
                // A null path from getCurrentLogFilePath makes AppendText throw, which lands in
                // the catch below and disables logging.
                using (StreamWriter w = File.AppendText(getCurrentLogFilePath()))
                {
                    w.WriteLine(log);
                    w.Flush();
                }
            }
            catch(Exception ex)
            {
                // Disable logging if an exception occurs
                _loggingEnabled = false;
                // Written straight to logcat rather than through Error, which would call back into
                // this method.
                Log.Error(LOG_TAG, "Logging disabled. " + ex.Message);
            }
        }

        /// <summary>
        /// Calculate the path of the current log file.
        /// The files are divided by the month and the log source. This method checks if the current month is the same as _currentMonth variable. 
        /// If yes, then the _currentPath is returned instantly, if the month is not the same, then the path is calculated from the log source and the month.
        /// The log directory is created if it does not exist. If the directory creation failed, then null is returned and logging is disabled. 
        /// </summary>
        private static string getCurrentLogFilePath()
        {
            // Only the two-digit month is used, so the same month of different years maps to the
            // same file and keeps appending to it, e.g. "Log_App_03.txt".
            string currentDateString = DateTime.Now.ToString("MM");

            // Cached path is reused until the month changes; the directory is checked once per
            // month.
            if (_currentMonth == currentDateString)
            {
                // If the month is unchanged then just return the current path
                return _currentPath;
            }
            else
            {
                var basePath = Path.Combine(OzFileManager.DataDir, "Logs", "Android");

                if (!OzFileManager.CreateDirIfNe(basePath, out string err))
                {
                    // Disable logging if directory cannot be created
                    _loggingEnabled = false;
                    Log.Error(LOG_TAG, "Logging disabled. Log directory cannot be created: " + basePath);
                    return null;
                }

                // Recalculate currentPath
                _currentPath = Path.Combine(basePath, "Log_" + _logSource + "_" + currentDateString + ".txt");
                // The month is cached only after the directory exists, so a failed creation is
                // retried on the next call if logging is re-enabled.
                _currentMonth = currentDateString;
                return _currentPath;
            }
        }
        
    }
}
