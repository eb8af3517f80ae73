/*
 * Plays received audio on a sound output device created through the dependency resolver. Incoming
 * AudioData is copied, converted when 8-bit, written to an IWaveOut and then re-raised through the
 * internal DataReceived event. A 60-second timer resets the output device whenever a whole
 * interval passes with no data. The static factory methods hand out one cached instance per
 * device, keyed by DeviceID for WASAPI and by product name otherwise, and an instance leaves the
 * cache through its Disposed event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Use this component to play audio samples on the default speaker of the user's computer.
    /// </summary>
    [DoNotObfuscateType]
    public class Speaker : AudioReceiver, ISpeaker
    {
        private readonly IWaveOut _waveOut;
        private static readonly ConcurrentDictionary<string, Speaker> CreatedDevices = new ConcurrentDictionary<string, Speaker>();

        /// <summary>
        /// Guards Start, Stop and ChangeFormat so that timer and device state change together.
        /// </summary>
        private object _sync;

        private Timer _resetTimer;

        /// <summary>
        /// Set by every received packet and cleared by each reset-timer tick; a tick resets the
        /// device only when the flag is still false.
        /// </summary>
        private bool _dataReceived;
        /// <summary>
        /// Lets Start tell that the timer was disposed and must be rebuilt, since a disposed
        /// System.Timers.Timer cannot be started again.
        /// </summary>
        private bool _resetTimerDisposed;

        public AudioFormat MediaFormat { get; private set; }
        public AudioDeviceInfo DeviceInfo { get { return _waveOut.DeviceInfo; } }
        public bool Initialized { get { return _waveOut.Initialized; } }
        public PlaybackState State { get { return _waveOut.PlaybackState; } }

        public event EventHandler<VoIPEventArgs<float>> LevelChanged;
        internal event EventHandler<AudioData> DataReceived;
        internal event EventHandler<EventArgs> Disposed;

        protected Speaker(AudioDeviceInfo info, AudioFormat format, AudioApi audio, WaveformParams waveformParams)
        {
            // The timer is created here but not started; Start runs it.
            InitTimer();

            AudioConverterType converterType;

            IWaveOutFactorySelector selector = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>();
            _waveOut = selector.CreateDevice(info, audio, format.AsWaveFormat(), waveformParams, out converterType);
            _waveOut.LevelChanged += WaveOut_LevelChanged;
            _waveOut.Stopped += WaveOut_Stopped;

            // The selector reports which converter the device needs, and the receiver adopts it.
            ConverterType = converterType;

            // The accepted format comes from what the device opened, keeping only the requested
            // packetization time. It becomes the single receive format, so audio from upstream
            // senders is converted to it.
            format = _waveOut.WaveFormat.AsVoIPMediaFormat(format.PacketizationTime);

            MediaFormat = format;

            SetReceiveFormats(new[] { format });

            _sync = new object();
        }

        private void InitTimer()
        {
            _resetTimerDisposed = false;
            _resetTimer = new Timer();
            _resetTimer.Interval = 60 * 1000;      //60s
            _resetTimer.Elapsed += _resetTimer_Elapsed;
            _resetTimer.Disposed += _resetTimer_Disposed;
        }


        void _resetTimer_Disposed(object sender, EventArgs e)
        {
            _resetTimerDisposed = true;
        }

        protected override void OnDataReceived(object sender, AudioData audioData)
        {
            // Marks activity for the reset timer before the packet is processed.
            _dataReceived = true;

            // The device gets a copy, with 8-bit data converted between signed and unsigned, while
            // DataReceived handlers get the original packet.
            var array = new byte[audioData.Data.Length];
            Array.Copy(audioData.Data, 0, array, 0, array.Length);

            if (audioData.Format.BitRate == 8)
                array = Converters.ConvertSignedUnsigned(audioData.Data);

            if (audioData.Data != null)
            {
                _waveOut.Write(array);
            }
            
            EventHandler<AudioData> handler = DataReceived;
            if (handler != null) handler(this, audioData);
        }

        protected override void Dispose(bool disposing)
        {
            if (_waveOut != null)
            {
                _waveOut.Stop();
                _waveOut.LevelChanged -= WaveOut_LevelChanged;
                _waveOut.Stopped -= WaveOut_Stopped;

                _waveOut.Dispose();
            }

            // The timer is stopped and its handlers detached before it is disposed. Raising
            // Disposed afterwards lets Speaker_Disposed drop the instance from CreatedDevices.
            _resetTimer.Stop();
            _resetTimer.Elapsed -= _resetTimer_Elapsed;
            _resetTimer.Disposed -= _resetTimer_Disposed;
            _resetTimer.Dispose();
            base.Dispose(disposing);
            EventHandler<EventArgs> handler = Disposed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets and sets the speaker volume level. Only for backward compatibility
        /// </summary>
        public float Volume
        {
            get { return _waveOut.Volume; }
            set { _waveOut.Volume = value; }
        }

        public float Level
        {
            get { return _waveOut.Level; }
        }

        public bool Muted
        {
            get
            {
                return _waveOut.Muted;
            }
            set
            {
                _waveOut.Muted = value;
            }
        }

        public void Start()
        {
            lock (_sync)
            {
                // Rebuilds the timer if it was disposed, then starts it before playback begins.
                if (_resetTimer == null || _resetTimerDisposed)
                {
                    InitTimer();
                }

                _resetTimer.Start();

                _waveOut.Start();
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _resetTimer.Stop();

                _waveOut.Stop();
            }

        }

        /// <summary>
        /// This event is raised when the speaker is stopped.
        /// </summary>
        public event EventHandler Stopped;

        private void _resetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: data at 10 s sets the flag, and the tick at 60 s clears it without a reset.
            // With no data until the tick at 120 s, the flag is still false there, so the device
            // is reset.
            if (!_dataReceived)
            {
                _waveOut.Reset();
            }
            _dataReceived = false;
        }

        private void WaveOut_LevelChanged(object sender, GenericEventArgs<float> e)
        {
            OnSpeakerLevelChanged();
        }

        private void WaveOut_Stopped(object sender, EventArgs e)
        {
            OnStopped();
        }

        private void OnStopped()
        {
            EventHandler handler = Stopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void OnSpeakerLevelChanged()
        {
            EventHandler<VoIPEventArgs<float>> handler = LevelChanged;
            // The level is read from the device rather than from the event argument and scaled by
            // 100, so 0.4 is reported as 40.
            if (handler != null) handler(this, new VoIPEventArgs<float>(_waveOut.Level * 100));
        }

        public static List<AudioDeviceInfo> GetDevices()
        {
            // WASAPI is the default audio API for listing devices and for the parameterless
            // factory calls.
            return GetDevices(AudioApi.WASAPI);
        }

        public static List<AudioDeviceInfo> GetDevices(AudioApi audio)
        {
            return CommonDependencyResolver.Resolve<IWaveOutFactorySelector>().GetDevices(audio);
        }

        public static Speaker GetDevice(AudioDeviceInfo info)
        {
            if (info == null)
                throw new NullReferenceException("Info parameter cannot be null.");

            return GetSpecificDevice(info, new AudioFormat(), AudioApi.WASAPI, new WaveformParams());
        }

        public static Speaker GetDevice(AudioDeviceInfo info, AudioApi audio)
        {
            return GetDevice(info, audio, new WaveformParams());
        }

        public static Speaker GetDevice(AudioDeviceInfo info, WaveformParams waveformParams)
        {
            // Supplying waveform parameters selects the Waveform API.
            return GetDevice(info, AudioApi.Waveform, waveformParams);
        }

        private static Speaker GetDevice(AudioDeviceInfo info, AudioApi audio, WaveformParams waveformParams)
        {
            if (info == null)
                throw new NullReferenceException("Info parameter cannot be null.");

            return GetSpecificDevice(info, new AudioFormat(), audio, waveformParams);
        }

        public static Speaker GetDefaultDevice()
        {
            return GetDefaultDevice(AudioApi.WASAPI);
        }

        public static Speaker GetDefaultDevice(AudioFormat format)
        {
            var audio = AudioApi.WASAPI;

            AudioDeviceInfo deviceFromOperatingSystem = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>().GetDefaultDeviceInfo(audio);
            if (deviceFromOperatingSystem != null)
            {
                // Only this overload passes a caller-chosen format; the other factory paths
                // request a default AudioFormat.
                return GetSpecificDevice(deviceFromOperatingSystem, format, audio, new WaveformParams());
            }
            return null;
        }

        public static Speaker GetDefaultDevice(AudioApi audio)
        {
            return GetDefaultDevice(audio, new WaveformParams());
        }

        public static Speaker GetDefaultDevice(WaveformParams waveformParams)
        {
            return GetDefaultDevice(AudioApi.Waveform, waveformParams);
        }

        private static Speaker GetDefaultDevice(AudioApi audio, WaveformParams waveformParams)
        {
            AudioDeviceInfo deviceFromOperatingSystem = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>().GetDefaultDeviceInfo(audio);
            if (deviceFromOperatingSystem != null)
            {
                // The speaker is created with the API reported by the found device info, not the
                // one passed in.
                return GetSpecificDevice(deviceFromOperatingSystem, new AudioFormat(), deviceFromOperatingSystem.AudioApi, waveformParams);
            }
            return null;
        }

        private static Speaker GetSpecificDevice(AudioDeviceInfo info, AudioFormat format, AudioApi audio, WaveformParams waveformParams)
        {
            // A cached instance is returned as is, ignoring the format, API and parameters of this
            // call.
            string key = GetKey(info);
            Speaker speaker;
            CreatedDevices.TryGetValue(key, out speaker);

            if (speaker != null)
            {
                return speaker;
            }
            Speaker newSpeaker = new Speaker(info, format, audio, waveformParams);

            newSpeaker.Disposed += Speaker_Disposed;
            CreatedDevices.TryAdd(key, newSpeaker);
            return newSpeaker;
        }

        private static string GetKey(AudioDeviceInfo deviceInfo)
        {
            // WASAPI devices are keyed by DeviceID and all others by ProductName. Speaker_Disposed
            // uses the same key to remove the entry.
            if (ExDeviceInfo.GetAudioApi(deviceInfo) == AudioApi.WASAPI)
                return deviceInfo.DeviceID;

            return deviceInfo.ProductName;
        }

        public static int GetDevicesCount()
        {
            return GetDevices().Count;
        }

        private static void Speaker_Disposed(object sender, EventArgs e)
        {
            var speaker = (Speaker)sender;
            speaker.Disposed -= Speaker_Disposed;
            string key = GetKey(speaker.DeviceInfo);
            CreatedDevices.TryRemove(key, out speaker);
        }

        public static void DisposeDevices()
        {
            foreach (var pair in CreatedDevices)
            {
                // Each Dispose raises Disposed and removes its own entry during enumeration, which
                // ConcurrentDictionary permits; Clear removes whatever remains.
                pair.Value.Dispose();
            }
            CreatedDevices.Clear();
        }

        public bool ChangeFormat(WaveFormat waveFormat)
        {
            if (waveFormat == null)
                throw new NullReferenceException("AudioWaveFormat cannot be null.");

            lock (_sync)
            {
                // On success, both the receive format and MediaFormat switch to the new format
                // with 20 ms packets, under the same lock as Start and Stop.
                var state = _waveOut.ChangeFormat(waveFormat);

                if (state)
                {
                    var format = waveFormat.AsVoIPMediaFormat(20);
                    SetReceiveFormats(new[] {format});
                    MediaFormat = format;
                }
                return state;
            }         
        }
    }
}
