/*
 * Captures microphone audio on Android as 16-bit PCM and hands it to DataAvailable subscribers in
 * small chunks. Start launches a background task that builds an AudioRecord, reads from it while
 * the shared _isRecording flag is set, and releases it on exit. Stop clears that flag, waits for
 * the task and disposes it, and Dispose calls Stop once. Start and Stop serialize on _sync, while
 * the capture loop reads the flag without the lock. Muting goes through the system AudioManager,
 * so it affects the whole device's microphone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Media;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Media
{
    class AndroidAudioInDevice : IWaveIn
    {
        /// <summary>
        /// Held as an int so Interlocked.Exchange can set it atomically; 1 means disposal has
        /// begun.
        /// </summary>
        private int _isDisposed = 0;
        private AudioDeviceInfo _deviceInfo;
        private WaveFormat _format;

        /// <summary>
        /// Nonzero while a capture task should run; written by Start, Stop and the task's exit
        /// path, and polled by the capture loop.
        /// </summary>
        private int _isRecording = 0;
        private Task _recorderTask = null;
        private readonly object _sync = new object();

        #region Constructors

        public AndroidAudioInDevice(AudioDeviceInfo deviceInfo, WaveFormat format)
        {
            _deviceInfo = deviceInfo;
            _format = format;
        }

        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Only the first caller sees 0 here, so Stop runs once even when Dispose is called
            // repeatedly or from several threads.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
            {
                return;
            }
            
            Stop();
        }

        #endregion 

        #region IAudioControl implementation

        public AudioDeviceInfo DeviceInfo { get { return _deviceInfo; } }

        public bool Initialized { get { return true; } }

        public float Volume { get { return 1f; } set { } }

        public float Level { get { return 100f; } }

        public bool Muted
        {
            get { return IsMuted(); }
            set { SetMute(value); }
        }
        public event EventHandler Stopped;

        public bool ChangeFormat(WaveFormat waveFormat)
        {
            return false;
        }

        private void SetMute(bool isMute)
        {
            AudioManager audioManager = (AudioManager)Application.Context.GetSystemService(Android.Content.Context.AudioService);

#pragma warning disable 618
            audioManager.MicrophoneMute = isMute;
#pragma warning restore 618
        }

        private bool IsMuted()
        {
            AudioManager audioManager = (AudioManager)Application.Context.GetSystemService(Android.Content.Context.AudioService);
#pragma warning disable 618
            return audioManager.MicrophoneMute;
#pragma warning restore 618
        }

        #endregion
        #region IWaveIn implementation

        public CaptureState State
        {
            get
            {
                return _isRecording == 0 ? CaptureState.Stopped : CaptureState.Recording;
            }
        }

        public WaveFormat WaveFormat { get { return _format; } }

        public event EventHandler<WaveInDataEventArgs> DataAvailable;

        public event EventHandler<GenericEventArgs<float>> LevelChanged;

        public void Start()
        {
            // The unlocked check returns fast when already recording; the repeat inside the lock
            // keeps two concurrent callers from both starting a task.
            if (_isRecording != 0)
            {
                return;
            }

            lock (_sync)
            {
                if (_isRecording != 0)
                {
                    return;
                }

                // Set before the task starts so the loop's first check sees it.
                _isRecording = 1;

                _recorderTask = new Task(() => startRecording());

                _recorderTask.Start();
            }
        }

        private void startRecording()
        {
            try
            {
                var recorder = createRecorder();
                try
                {
                    recorder.StartRecording();

                    // Each pass allocates a fresh 64-byte array, so a handler may keep the array
                    // it receives without the next read overwriting it.
                    while (_isRecording != 0)
                    {
                        byte[] buffer = new byte[64];
                        int numberOfBytesRead = recorder.Read(buffer, 0, buffer.Length);

                        // Read blocks until audio arrives, so Stop may have cleared the flag
                        // meanwhile; returning here drops that chunk and skips recorder.Stop, but
                        // the finally below still releases the recorder.
                        if (_isRecording == 0)
                        {
                            return;
                        }
                        callOnDataAvailable(buffer, numberOfBytesRead);
                    }

                    recorder.Stop();
                }
                finally
                {
                    recorder.Release();
                }
            }
            finally
            {
                // Runs even when building or starting the recorder throws, so State reports
                // Stopped after a failure; the exception stays on the task and surfaces from the
                // Wait in Stop as an AggregateException.
                _isRecording = 0;
            }
        }

        private AudioRecord createRecorder()
        {
            // Smallest buffer Android accepts for this sample rate with 16-bit PCM, used as the
            // recorder's buffer size.
            int minBufSize = Android.Media.AudioRecord.GetMinBufferSize(_format.SampleRate, ChannelIn.Default, Android.Media.Encoding.Pcm16bit);

            Android.Media.AudioFormat format = new Android.Media.AudioFormat.Builder()
                .SetSampleRate(_format.SampleRate)
                .SetChannelMask(ChannelOut.Default)
                .SetEncoding(Android.Media.Encoding.Pcm16bit)
                .Build();

            AudioRecord audioRecord = new AudioRecord.Builder()
                .SetAudioFormat(format)
                .SetAudioSource(Android.Media.AudioSource.VoiceCommunication)
                .SetPrivacySensitive(true)
                .SetBufferSizeInBytes(minBufSize)
                .Build();

            return audioRecord;
        }

        private void callOnDataAvailable(byte[] buffer, int numberOfBytesInBuffer)
        {
            var eventArgs = new WaveInDataEventArgs(buffer, numberOfBytesInBuffer);

            DataAvailable?.Invoke(this, eventArgs);
        }

        public void Stop()
        {
            if (_isRecording == 0 && _recorderTask == null)
            {
                return;
            }

            lock (_sync)
            {
                // Clearing the flag first lets the loop exit once its current blocking Read
                // returns; Wait then holds the caller until the task has released the recorder.
                _isRecording = 0;

                if (_recorderTask == null)
                {
                    return;
                }

                if (_recorderTask.IsCompleted == false)
                {
                    _recorderTask.Wait();
                }

                _recorderTask.Dispose();
                // Nulling the task lets a later Start create a fresh one.
                _recorderTask = null;
            }
        }

        #endregion

    }

}
