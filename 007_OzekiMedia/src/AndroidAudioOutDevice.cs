/*
 * Plays 16-bit PCM audio through an Android AudioTrack set up for low-latency voice communication.
 * Start builds the track on first use and plays it, Write pushes bytes into it, Stop halts it,
 * Reset rebuilds it, and Dispose stops and releases it once. One lock object guards the track, the
 * initialized flag and the playing flag, so Write never touches a track that is being released.
 * Volume reads and sets the system voice-call stream volume, not the track's own, as a 0 to 1
 * fraction.
 */
using System;
using System.Threading;
using Android.App;
using Android.Media;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Media
{
    #pragma warning disable CA1416
    class AndroidAudioOutDevice : IWaveOut
    {
        /// <summary>
        /// Kept as an int so Interlocked.Exchange can set it atomically; 1 means disposed.
        /// </summary>
        private int _isDisposed = 0;
        private AudioDeviceInfo _deviceInfo;
        private WaveFormat _format;

        private bool _isInitialized = false;
        private bool _isPlaying = false;
        private AudioTrack _track = null;

        private readonly object _sync = new object();

        #region Constructors

        public AndroidAudioOutDevice(AudioDeviceInfo deviceInfo, WaveFormat format)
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
            // Exchange returns the old value, so only the first call sees 0 and runs the teardown;
            // any later call returns at once.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
            {
                return;
            }

            Stop();
            lock (_sync)
            {
                disposeAndNullTrack();
                _isInitialized = false;
            }
        }

        private void disposeAndNullTrack()
        {
            if (_track == null)
            {
                return;
            }

            // Release frees the native player and Dispose frees the managed wrapper. Nulling the
            // field lets Stop skip a track that no longer exists.
            _track.Release();
            _track.Dispose();
            _track = null;
        }

        #endregion

        #region IAudioControl implementation

        public AudioDeviceInfo DeviceInfo { get { return _deviceInfo; } }

        public bool Initialized { get { return _isInitialized; } }

        public float Volume { get { return getVolume(); } set { setVolume(value); } }

        /// <summary>
        /// Fixed values: Level is always 100, and Muted always reads false and ignores writes.
        /// </summary>
        public float Level { get { return 100f; } }

        public bool Muted { get { return false; } set { } }
        public event EventHandler Stopped;

        /// <summary>
        /// Format changes are not supported; the format passed to the constructor stays in use.
        /// </summary>
        public bool ChangeFormat(WaveFormat waveFormat)
        {
            return false;
        }

        private float getVolume()
        {
            AudioManager manager = (AudioManager)Application.Context.GetSystemService(Android.Content.Context.AudioService);

#pragma warning disable 618
            int currentVolume = manager.GetStreamVolume(Android.Media.Stream.VoiceCall);
            int maxVolume = manager.GetStreamMaxVolume(Android.Media.Stream.VoiceCall);
#pragma warning restore 618

            // The step index is turned into a fraction, e.g. step 3 of a maximum 5 gives 0.6.
            return (float)currentVolume / (float)maxVolume;
        }

        private void setVolume(float volume)
        {
            AudioManager manager = (AudioManager)Application.Context.GetSystemService(Android.Content.Context.AudioService);
#pragma warning disable 618
            int maxVolume = manager.GetStreamMaxVolume(Android.Media.Stream.VoiceCall);
            // The value is clamped to 0..1, scaled to the stream's step range and rounded, e.g.
            // 0.5 with a maximum of 7 gives 3.5, which rounds to even as 4; 1.7 clamps to 1 and
            // gives 7. Flags 0 sets the volume without showing system UI.
            int volumeToSet = (int)Math.Round(fixVolume(volume) * maxVolume, 0);
            manager.SetStreamVolume(Android.Media.Stream.VoiceCall, volumeToSet, 0);        
#pragma warning restore 618
        }

        private float fixVolume(float volume)
        {
            if (volume < 0)
            {
                return 0;
            }

            if (volume > 1)
            {
                return 1;
            }

            return volume;
        }

        #endregion
        #region IWaveOut implementation

        public PlaybackState PlaybackState
        {
            get
            {
                // Read without the lock, so it can lag a Start or Stop running on another thread.
                return _isPlaying ? PlaybackState.Playing : PlaybackState.Stopped;
            }
        }

        public WaveFormat WaveFormat { get { return _format; } }

        public event EventHandler<GenericEventArgs<float>> LevelChanged;

        /// <summary>
        /// The lock is held for the whole rebuild, so no Write can run between the teardown and the
        /// new track. Stop and Start take the same lock again, which Monitor allows on the owning
        /// thread.
        /// </summary>
        public void Reset()
        {
            lock (_sync)
            {
                Stop();
                disposeAndNullTrack();
                _isInitialized = false;
                Start();
            }
        }

        public void Write(byte[] data)
        {
            // Data written before the first Start, or after Reset or Dispose released the track,
            // is dropped silently. In stream mode the track's Write blocks until the data is
            // queued; the lock keeps Reset and Dispose from releasing the track meanwhile.
            lock (_sync)
            {
                if (_isInitialized == false)
                {
                    return;
                }

                _track.Write(data, 0, data.Length);
            }
        }

        public void Start()
        {
            // Fast path without the lock; the check is repeated under the lock because another
            // thread may start playback in between.
            if (_isPlaying)
            {
                return;
            }

            lock (_sync)
            {
                if (_isPlaying)
                {
                    return;
                }

                // True on the first Start and after Reset cleared the flag; the track is built
                // here, before Play.
                if(_isInitialized == false)
                {
                    initialize();
                }

                _track.Play();
                _isPlaying = true;
            }
        }

        private void initialize()
        {
            // The platform's smallest buffer for this rate, channel mask and 16-bit encoding is
            // used unchanged as the track buffer, which keeps latency low.
            int minBufSize = Android.Media.AudioTrack.GetMinBufferSize(_format.SampleRate, getChannelOut(_format), Android.Media.Encoding.Pcm16bit);

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
#pragma warning disable 618
                .SetUsage(AudioUsageKind.VoiceCommunication)
                .SetLegacyStreamType(Android.Media.Stream.VoiceCall)
#pragma warning restore 618
                .SetFlags(AudioFlags.LowLatency)
                .Build();

            Android.Media.AudioFormat format = new Android.Media.AudioFormat.Builder()
                .SetSampleRate(_format.SampleRate)
                .SetChannelMask(getChannelOut(_format))
                .SetEncoding(Android.Media.Encoding.Pcm16bit)
                .Build();

            // Stream mode means samples come only through Write, each call queuing into the small
            // buffer set above.
            _track = new AudioTrack.Builder()
                .SetAudioAttributes(audioAttributes)
                .SetAudioFormat(format)
                .SetBufferSizeInBytes(minBufSize)
                .SetTransferMode(AudioTrackMode.Stream)
                .SetPerformanceMode(AudioTrackPerformanceMode.LowLatency)
                .Build();

            _isInitialized = true;
        }

        private ChannelOut getChannelOut(WaveFormat waveFormat)
        {
            // Only exactly 2 channels maps to stereo; every other count, 1 or more than 2, plays
            // as mono.
            if(waveFormat.Channels == 2)
            {
                return ChannelOut.Stereo;
            }

            return ChannelOut.Mono;
        }

        public void Stop()
        {
            lock (_sync)
            {
                // The track is null before the first Start or after release. Stop keeps the track
                // so a later Start can resume it with Play.
                if (_track != null)
                {
                    _track.Stop();
                }

                _isPlaying = false;
            }
        }

        #endregion
    }
    #pragma warning restore CA1416
}
