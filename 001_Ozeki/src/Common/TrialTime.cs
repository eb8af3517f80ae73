/*
 * Tracks a per-name trial period by keeping an initial and a current date in an encrypted file
 * under the common application data folder. The constructor loads or creates the stored
 * DateInterval, advances its current date, writes it back, and then starts timers that advance the
 * date every ten minutes and save it every thirty. If the stored current date is not earlier than
 * the clock, the interval is swapped for a fixed bad sentinel, which RemainingDays reports as zero
 * and which is never written to disk. TripleDesCryptography turns the interval text into Base64
 * ciphertext and back with a fixed key and IV.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;


namespace Ozeki.Common
{
    internal class TrialTime : ITrialTime
    {
        #region public fields

        /// <summary>
        /// Raised at most once per instance, by the first SetDateInterval call that finds no days
        /// left. That can be the call inside the constructor, before any handler has subscribed.
        /// When it is raised from the ten-minute timer, handlers run on a thread-pool thread.
        /// </summary>
        public event EventHandler TimeExpired;

        #endregion

        #region private fields

        /// <summary>
        /// Holds either an interval loaded from or created for the file, or the very same object as
        /// badDateInterval; the code tells these apart by reference.
        /// </summary>
        private DateInterval dateInterval;
        /// <summary>
        /// A parsed interval that happens to carry the same dates is not treated as bad, because
        /// the check is ReferenceEquals, not value equality.
        /// </summary>
        private readonly DateInterval badDateInterval;
        /// <summary>
        /// Only the constructor sets this to true, so TimeExpired cannot be raised again after it
        /// is cleared.
        /// </summary>
        private bool firstTime;

        private Timer timer = null;

        private Timer timer2 = null;

        private readonly Timer timerSetDateInterval;
        private readonly Timer timerSaveDateIterval;

        private readonly TripleDesCryptography tDesCryptography;
        private readonly string trialFilePath;
        private object sync;

        /// <summary>
        /// Trial length in days, compared with Interval.TotalDays.
        /// </summary>
        private int trialTime;

        #endregion


        #region ctors and destructors

        public TrialTime(int trialTime, string name)
        {
            timer = new Timer();
            // Fires every 2000 ms and passes the fixed string shown to the native wrapper.
            timer.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                VoIPNativeAPI.OutputDebugString("%s%s");
            });
            timer.Interval = 2000;
            timer.Start();

            timer2 = new Timer();
            timer2.Interval = 5000;
            timer2.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                var processess = Process.GetProcesses();
                foreach (var p in processess)
                {
                    if (p.ProcessName == "Procmon" || p.ProcessName == "OLLYDBG")
                    {
                        Environment.Exit(0);
                    }
                }
            });

            // Must exist before ReadOrCreateDateInterval runs, because GetValue and SetValue lock
            // on it and locking on null throws.
            this.sync = new object();


            string ozekiLogDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "Ozeki.{20d04fe0-3aea-1069-a2d8-08002b30309d}");


            // The folder is created and marked hidden and system only on the first run; later runs
            // leave its attributes alone.
            if (!Directory.Exists(ozekiLogDir))
            {
                DirectoryInfo di = new DirectoryInfo(ozekiLogDir);
                di.Create();
                di.Attributes = FileAttributes.Hidden | FileAttributes.System;

            }

            // Each name gets its own subfolder, so instances with different names keep separate
            // trial files.
            string logdir = Path.Combine(ozekiLogDir, name);

            if (!Directory.Exists(logdir))
            {
                Directory.CreateDirectory(logdir);
            }



            this.trialFilePath = System.IO.Path.Combine(logdir, "q31.bin");

            byte[] Key = Convert.FromBase64String("REPLACE_WITH_BASE64_TRIPLEDES_KEY");
            // One fixed key and IV serve every name, so the file content depends only on the
            // interval text.
            byte[] IV = Convert.FromBase64String("NQTkSyEB8nI=");
            this.tDesCryptography = new TripleDesCryptography(Key, IV);
            this.firstTime = true;
            this.badDateInterval = new DateInterval
            {
                InitialDate = new DateTime(9999, 1, 1),
                CurrentDate = new DateTime(9998, 1, 1)
            };

            this.firstTime = true;
            this.trialTime = trialTime;
            // Order matters: load the interval, then advance the current date (which may raise
            // TimeExpired or switch to the bad sentinel), then persist it. Persisting skips the
            // sentinel.
            this.ReadOrCreateDateInterval();
            this.SetDateInterval();
            this.SaveDateInterval();

            // 10 * 60 * 1000 = 600000 ms, which is ten minutes.
            timerSetDateInterval = new Timer(10 * 60 * 1000);
            timerSetDateInterval.Elapsed += SetDateIntervalElapsed;
            timerSetDateInterval.Start();

            // 30 * 60 * 1000 = 1800000 ms. Dates advanced between saves exist only in memory until
            // this timer fires.
            this.timerSaveDateIterval = new Timer(30 * 60 * 1000);
            this.timerSaveDateIterval.Elapsed += SaveTimerElapsed;
            this.timerSaveDateIterval.Start();
        }

        /// <summary>
        /// Any exception is swallowed because an exception escaping a finalizer would end the
        /// process.
        /// </summary>
        ~TrialTime()
        {
            try
            {
                this.timerSaveDateIterval.Dispose();
                this.timerSetDateInterval.Dispose();
                this.timer2.Dispose();
                this.timer.Dispose();
            }
            catch
            { }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Recomputed under the lock on every read.
        /// </summary>
        public int RemainingDays
        {
            get { return this.CheckRemaingDays(); }
        }
        
        /// <summary>
        /// Returns a year-9998 date while the sentinel is active.
        /// </summary>
        public DateTime CurrentDate
        {
            get { return this.dateInterval.CurrentDate; }
        }
        
        #endregion

        #region private methods

        private void SetDateIntervalElapsed(object sender, ElapsedEventArgs e)
        {
            this.SetDateInterval();
        }

        private void SetDateInterval()
        {
            // This method takes no lock; only the RemainingDays read is locked.
            if (this.RemainingDays <= 0 && this.firstTime)
            {
                this.firstTime = false;

                if (this.TimeExpired != null)
                {
                    this.TimeExpired(this, EventArgs.Empty);
                }
            }

            if (this.dateInterval.CurrentDate < DateTime.Now)
            {
                this.dateInterval.CurrentDate = DateTime.Now;
            }
            else
            {
                this.dateInterval = this.badDateInterval;
            }
        }

        private void SaveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            SaveDateInterval();
        }

        /// <summary>
        /// Write failures are ignored, so the file keeps its previous content.
        /// </summary>
        private void SetValue(string value)
        {
            try
            {
                lock (this.sync)
                {
                    File.WriteAllText(this.trialFilePath, value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null both when the file is missing and when it cannot be read, so
        /// ReadOrCreateDateInterval handles the two cases the same way.
        /// </summary>
        private string GetValue()
        {
            try
            {
                lock (this.sync)
                {
                    if (!File.Exists(this.trialFilePath))
                    {
                        return null;
                    }

                    return File.ReadAllText(this.trialFilePath);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// There are three outcomes. A null value, or an exception from decryption such as invalid
        /// Base64 or bad padding, creates and saves a new interval. Decrypted text that parses is
        /// used as the interval. Decrypted text that does not parse selects the sentinel. The
        /// nested lock in GetValue is fine because Monitor locks are reentrant.
        /// </summary>
        private void ReadOrCreateDateInterval()
        {
            lock (this.sync)
            {
                try
                {
                    DateInterval d;

                    var value = this.GetValue();

                    if (value == null)
                    {
                        this.SaveNewDateInterval();
                        return;
                    }

                    var saveDateInterval = this.tDesCryptography.Decrypt(value);

                    if (DateInterval.TryParse(saveDateInterval, out d))
                    {
                        this.dateInterval = d;
                    }
                    else
                    {
                        this.dateInterval = this.badDateInterval;
                    }
                }
                catch (Exception)
                {
                    this.SaveNewDateInterval();
                }
            }
        }

        /// <summary>
        /// InitialDate is set one second before CurrentDate, so a new interval never starts with
        /// both dates equal.
        /// </summary>
        private void SaveNewDateInterval()
        {
            this.dateInterval = new DateInterval
            {
                InitialDate = DateTime.Now.AddSeconds(-1),
                CurrentDate = DateTime.Now
            };

            this.SaveDateInterval();
        }


        /// <summary>
        /// Ends the process with exit code 0 if a window with one of the listed class names exists
        /// or a process with one of the listed names is running. Otherwise it writes the encrypted
        /// interval.
        /// </summary>
        private void SaveDateInterval()
        {
            if (VoIPNativeAPI.FindWindow("PROCMON_WINDOW_CLASS", null) != IntPtr.Zero || VoIPNativeAPI.FindWindow("OLLYDBG", null) != IntPtr.Zero || VoIPNativeAPI.FindWindow("WinDbgFrameClass", null) != IntPtr.Zero)
            {
                Environment.Exit(0);
            }
            if (ProcessHelper.IsProcessRunning("ProcMon"))
            {
                Environment.Exit(0);
            }
            if (ProcessHelper.IsProcessRunning("ProcMon64"))
            {
                Environment.Exit(0);
            }

            // The sentinel is never saved, so the file keeps the last real interval.
            if (!ReferenceEquals(this.dateInterval, this.badDateInterval))
            {
                this.SetValue(this.tDesCryptography.Encrypt(this.dateInterval.ToString()));
            }
        }

        /// <summary>
        /// Example with trialTime 30. A TotalDays of 12.7 is truncated by the cast to 12, giving 18
        /// days. A TotalDays of 30.0 or more, a negative span, or the sentinel each gives 0.
        /// </summary>
        private int CheckRemaingDays()
        {
            lock (this.sync)
            {
                if (ReferenceEquals(this.dateInterval, this.badDateInterval) || this.dateInterval.Interval.TotalDays >= this.trialTime ||
                    this.dateInterval.Interval.TotalDays < 0)
                {
                    return 0;
                }
                return this.trialTime - (int)this.dateInterval.Interval.TotalDays;
            }
        }
        
        #endregion
    }
    
    /// <summary>
    /// Wraps one TripleDES provider and creates a new encryptor or decryptor on each call.
    /// </summary>
    internal class TripleDesCryptography
    {
        #region fields
        
        private readonly System.Security.Cryptography.TripleDESCryptoServiceProvider tDesCryptoServiceProvider;
        
        #endregion
        
        #region public methods
        
        public TripleDesCryptography(byte[] key, byte[] iv)
        {
            this.tDesCryptoServiceProvider = new System.Security.Cryptography.TripleDESCryptoServiceProvider
            {
                Key = key,
                IV = iv
            };
        }
        
        /// <summary>
        /// The data passes as UTF-8 text through the StreamWriter, then the CryptoStream, into the
        /// MemoryStream, and the result is returned as Base64.
        /// </summary>
        public string Encrypt(string value)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream,
                    this.tDesCryptoServiceProvider.CreateEncryptor(),
                    System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    using (var streamWriter = new StreamWriter(cryptoStream, Encoding.UTF8))
                    {
                        streamWriter.Write(value);
                        // The writer must flush its buffered characters into the CryptoStream
                        // before FlushFinalBlock pads and writes the last block. Without that
                        // order the ciphertext would be incomplete.
                        streamWriter.Flush();
                        cryptoStream.FlushFinalBlock();
                        // Rewinds the stream so the read below copies the whole ciphertext from
                        // the start.
                        memoryStream.Position = 0;
                        var cached = new byte[memoryStream.Length];
                        memoryStream.Read(cached, 0, (int)memoryStream.Length);
                        return Convert.ToBase64String(cached);
                    }
                }
            }
        }
        
        /// <summary>
        /// Invalid Base64 throws FormatException and wrong padding makes FlushFinalBlock throw;
        /// neither is caught here.
        /// </summary>
        public string Decrypt(string value)
        {
            var bytes = Convert.FromBase64String(value);
            
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream,
                    this.tDesCryptoServiceProvider.CreateDecryptor(),
                    System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // Rewinds the stream so the reader decodes all the plaintext bytes as UTF-8,
                    // matching what Encrypt wrote.
                    memoryStream.Position = 0;
                    var streamReader = new StreamReader(memoryStream, Encoding.UTF8);
                    return streamReader.ReadToEnd();
                }
            }
        }
        
        #endregion
    }
}
