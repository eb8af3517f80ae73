using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Speaker: an Audio output device that is able to render and playback Ozeki audio format.
    /// </summary>
    [Ozeki.Common.DoNotObfuscateType]
    public class Speaker : AudioReceiver, ISpeaker
    {
        /// <summary>
        ///Occurs when the level of the played audio has changed.
        /// </summary>
        public event EventHandler<VoIPEventArgs<float>> LevelChanged;


        /// <summary>
        /// Event occurs when Speaker get the audio data.
        /// </summary>
        public event EventHandler<AudioData> DataReceived;

        internal event EventHandler<EventArgs> Disposed;

        readonly IWaveOut _waveOut;
        /// <summary>
        /// One Speaker per device key, shared by every caller that asks for that device. An entry
        /// is removed when its Speaker raises Disposed.
        /// </summary>
        static readonly ConcurrentDictionary<string, Speaker> CreatedDevices;
        /// <summary>
        /// The audio format which is used by the playback device.
        /// </summary>
        public AudioFormat MediaFormat { get; private set; }
        /// <summary>
        /// The device informations of the speaker.
        /// </summary>
        public AudioDeviceInfo DeviceInfo
        {
            get
            {
                return _waveOut.DeviceInfo;
            }
        }
        /// <summary>
        /// Indicates whether the device is usable or not. 
        /// If it is true, then the device is usable, otherwise the device will not produce any sound. 
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _waveOut.Initialized;
            }
        }
        /// <summary>
        /// Returns the playback state of the device. Playback state can be Playing, Paused or Stopped.
        /// </summary>
        public PlaybackState State
        {
            get
            {
                return _waveOut.PlaybackState;
            }
        }
        /// <summary>
        /// Guards Start, Stop and ChangeFormat so timer and device state change together.
        /// </summary>
        object _sync;

        /// <summary>
        /// Restarts the device after a full interval with no incoming audio. _dataReceived is set
        /// per packet and cleared per tick.
        /// </summary>
        Timer _resetTimer;
        bool _dataReceived;
        bool _resetTimerDisposed;

        static Speaker()
        {
            CreatedDevices = new ConcurrentDictionary<string, Speaker>();
        }

        /// <summary>
        /// The format the Speaker reports is the one the created device ends up with, not
        /// necessarily the one requested.
        /// </summary>
        protected Speaker(AudioDeviceInfo info, AudioFormat format, AudioApi audio, WaveformParams waveformParams)
        {
            InitTimer();

            AudioConverterType type;
            var resolver = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>();
            _waveOut = resolver.CreateDevice(info, audio, WaveFormatEx.AsWaveFormat(format), waveformParams, out type);
            _waveOut.LevelChanged += WaveOut_LevelChanged;
            _waveOut.Stopped += WaveOut_Stopped;

            ConverterType = type;
            // Takes the device's actual wave format but keeps the caller's packetization time.
            format = WaveFormatEx.AsVoIPMediaFormat(_waveOut.WaveFormat, format.PacketizationTime);

            MediaFormat = format;
            SetReceiveFormats(new[] { format });

            _sync = new object();
        }

        /// <summary>
        /// Builds a fresh timer. Start also calls this when the previous timer was disposed,
        /// because a disposed timer cannot be started again.
        /// </summary>
        private void InitTimer()
        {
            _resetTimerDisposed = false;
            _resetTimer = new Timer();
            // 60 * 1000 ms, so the device is checked once a minute.
            _resetTimer.Interval = 60 * 1000;
            _resetTimer.Elapsed += _resetTimer_Elapsed;
            _resetTimer.Disposed += _resetTimer_Disposed;
        }

        /// <summary>
        /// Lets Start see that the timer can no longer be used and must be rebuilt.
        /// </summary>
        private void _resetTimer_Disposed(object sender, EventArgs e)
        {
            _resetTimerDisposed = true;

        }

        /// <summary>
        /// Marks this interval as active, so the next reset tick leaves the device alone.
        /// </summary>
        protected override void OnDataReceived(object sender, AudioData audioData)
        {
            _dataReceived = true;

            if (audioData.Data != null)
            {
                var data = new byte[audioData.Data.Length];
                Array.Copy(audioData.Data, 0, data, 0, data.Length);

                // 8-bit samples are converted between signed and unsigned form before they reach the
                // device.
                if (audioData.Format.BitRate == 8)
                {
                    data = Converters.ConvertSignedUnsigned(audioData.Data);
                }

                _waveOut.Write(data);
            }

            var handler = DataReceived;
            if (handler != null)
                handler(this, audioData);
        }

        /// <summary>
        /// The device is stopped and its events unhooked before it is disposed, so no Stopped or
        /// LevelChanged arrives from a torn-down device.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_waveOut != null)
            {
                _waveOut.Stop();
                _waveOut.LevelChanged -= WaveOut_LevelChanged;
                _waveOut.Stopped -= WaveOut_Stopped;
                _waveOut.Dispose();
            }
            _resetTimer.Stop();
            _resetTimer.Elapsed -= _resetTimer_Elapsed;
            _resetTimer.Disposed -= _resetTimer_Disposed;
            _resetTimer.Dispose();
            base.Dispose(disposing);

            // Raised last, so the static cache drops this Speaker only after its resources are
            // released.
            var handler = Disposed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns a Speaker with the specified parameters.
        /// </summary>
        /// <param name="info">The device information of the specified speaker device.</param>
        /// <returns>Returns a Speaker using the WASAPI audio api.</returns>
        public static Speaker GetDevice(AudioDeviceInfo info)
        {
            // A null info is reported as NullReferenceException, not ArgumentNullException.
            if (info == null)
                throw new NullReferenceException("Info parameter cannot be null.");
            return GetSpecificDevice(info, new AudioFormat(), AudioApi.WASAPI, new WaveformParams());
        }

        /// <summary>
        /// Returns a Speaker with the specified parameters.
        /// </summary>
        /// <param name="info">The device information of the specified speaker device.</param>
        /// <param name="audio">The audio api used by the playback device.</param>
        /// <returns>Returns a Speaker with the given parameters</returns>
        public static Speaker GetDevice(AudioDeviceInfo info, AudioApi audio)
        {
            return GetDevice(info, audio, new WaveformParams());
        }

        /// <summary>
        /// Returns a Speaker with the specified parameters.
        /// </summary>
        /// <param name="info">The device information of the specified speaker device.</param>
        /// <returns>Returns a Speaker with GetDevice(info, AudioApi.Waveform, waveformParams) parameter.</returns>
        public static Speaker GetDevice(AudioDeviceInfo info, WaveformParams waveformParams)
        {
            // A call without an api but with waveform parameters uses the Waveform api rather than
            // WASAPI.
            return GetDevice(info, AudioApi.Waveform, waveformParams);
        }

        /// <summary>
        /// Returns the Speaker with the specified parameters.
        /// </summary>
        /// <param name="info">The device information of the specified speaker device.</param>
        /// <param name="audio">The audio api used by the playback device.</param>
        /// <param name="waveformParameters">A WaveformParams struct which holds the transmitter's and the receiver's parameters.</param>
        /// <returns>Returns a Speaker with the given parameters.</returns>
        static Speaker GetDevice(AudioDeviceInfo info, AudioApi audio, WaveformParams waveformParameters)
        {
            if (info == null)
                throw new NullReferenceException("Info parameter cannot be null.");
            return GetSpecificDevice(info, new AudioFormat(), audio, waveformParameters);
        }

        /// <summary>
        /// Returns the default speaker device.
        /// </summary>
        /// <returns>Returns the default speaker device with the WASAPI audio api.</returns>
        public static Speaker GetDefaultDevice()
        {
            return GetDefaultDevice(AudioApi.WASAPI);
        }



        /// <summary>
        /// Returns the default speaker device.
        /// </summary>
        ///
        /// <param name="format">Format of the Speaker object.</param>
        /// <returns>Returns the default speaker device with the WASAPI audio api.</returns>
        public static Speaker GetDefaultDevice(AudioFormat format)
        {
            // This overload always uses WASAPI, whatever format is passed. It returns null when
            // there is no default device.
            const AudioApi audioApi = AudioApi.WASAPI;
            var resolver = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>();
            var info = resolver.GetDefaultDeviceInfo(audioApi);
            if (info != null)
                return GetSpecificDevice(info, format, audioApi, new WaveformParams());
            return null;
        }

        /// <summary>
        /// Returns the default speaker device.
        /// </summary>
        /// <param name="audio">The audio api used by the playback device.</param>
        /// <returns>Returns the default speaker device with the specified parameters.</returns>
        public static Speaker GetDefaultDevice(AudioApi audio)
        {
            return GetDefaultDevice(audio, new WaveformParams());
        }

        /// <summary>
        /// Returns the default speaker device.
        /// </summary>
        /// <param name="waveformParams">A WaveformParam struct which holds the parameters of the transmitter and the receiver.</param>
        /// <returns>Returns the default audioapi.waveform device with the specified parameters.</returns>
        public static Speaker GetDefaultDevice(WaveformParams waveformParams)
        {
            return GetDefaultDevice(AudioApi.Waveform, waveformParams);
        }

        /// <summary>
        /// Returns the default speaker device.
        /// </summary>
        /// <param name="audio">The audio api used by the playback device.</param>
        /// <param name="waveformParams">A WaveformParam struct which holds the parameters of the transmitter and the receiver.</param>
        /// <returns>Returns the default device of the given audio api with the specified parameters.</returns>
        static Speaker GetDefaultDevice(AudioApi audio, WaveformParams waveformParams)
        {
            var resolver = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>();
            var info = resolver.GetDefaultDeviceInfo(audio);
            if (info != null)
            {
                // The api passed on is the one carried by the returned device info.
                return GetSpecificDevice(info, new AudioFormat(), info.AudioApi, waveformParams);
            }

            return null;
        }

        /// <summary>
        /// format, audio and waveformParams only matter when no Speaker exists yet for the key. A
        /// cached Speaker is returned unchanged.
        /// </summary>
        static Speaker GetSpecificDevice(AudioDeviceInfo info, AudioFormat format, AudioApi audio, WaveformParams waveformParams)
        {
            lock (CreatedDevices)
            {
                var key = GetKey(info);
                Speaker speaker;
                CreatedDevices.TryGetValue(key, out speaker);
                if (speaker != null)
                    return speaker;
                speaker = new Speaker(info, format, audio, waveformParams);
                speaker.Disposed += Speaker_Disposed;
                CreatedDevices.TryAdd(key, speaker);
                return speaker;
            }
        }

        /// <summary>
        /// Returns the number of available speaker devices.
        /// </summary>
        public static int GetDevicesCount()

        {
            return GetDevices().Count;
        }

        /// <summary>
        /// Occurs when Speaker stopped.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// A minute with no packets resets the device. Clearing the flag starts the next minute's
        /// check.
        /// </summary>
        private void _resetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_dataReceived)
                _waveOut.Reset();
            _dataReceived = false;
        }

        /// <summary>
        /// Sets the speaker volume between 0.0f (0%) and 1.0f (100%).
        /// </summary>
        public float Volume
        {
            get
            {
                return _waveOut.Volume;
            }
            set
            {
                _waveOut.Volume = value;
            }
        }

        /// <summary>
        /// Returns the current level of the Speaker device between 0.0f (0%) and 1.0f (100%).
        /// </summary>
        public float Level
        {
            get
            {
                return _waveOut.Level;
            }
        }

        /// <summary>
        /// Gets or Sets whether device is muted or not.
        /// </summary>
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

        /// <summary>
        /// Starts playing the device.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                // The timer may be missing or already disposed, for example after Dispose.
                if (_resetTimer == null || _resetTimerDisposed)
                    InitTimer();
                _resetTimer.Start();
                _waveOut.Start();
            }
        }

        /// <summary>
        /// Stops playing the device.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _resetTimer.Stop();
                _waveOut.Stop();
            }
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
            var handler = Stopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnSpeakerLevelChanged()
        {
            var handler = LevelChanged;
            // Level runs from 0.0 to 1.0, but the event reports a percentage: 0.25 becomes 25.
            if (handler != null)			
                handler(this, new VoIPEventArgs<float>(_waveOut.Level * 100));
        }

        /// <summary>
        /// Returns a list containing the available speaker device infos.
        /// </summary>
        /// <returns>Returns a List of AudioDeviceInfos.</returns>
        public static List<AudioDeviceInfo> GetDevices()
        {
            return GetDevices(AudioApi.WASAPI);
        }

        /// <summary>
        /// Returns a list containing the available speaker device infos.
        /// </summary>
        /// <param name="audio">Audio Api. </param>
        /// <returns>Returns a List of AudioDeviceInfos. </returns>
        public static List<AudioDeviceInfo> GetDevices(AudioApi audio)
        {
            var resolver = CommonDependencyResolver.Resolve<IWaveOutFactorySelector>();
            return resolver.GetDevices(audio);
        }

        /// <summary>
        /// WASAPI devices are keyed by DeviceID. Other apis use ProductName, so two devices with
        /// the same product name share one Speaker.
        /// </summary>
        static string GetKey(AudioDeviceInfo deviceInfo)
        {
            if (ExDeviceInfo.GetAudioApi(deviceInfo) == AudioApi.WASAPI)
                return deviceInfo.DeviceID;
            return deviceInfo.ProductName;
        }

        /// <summary>
        /// Occurs when a Speaker is disposed.
        /// </summary>
        /// <param name="sender">Speaker.</param>
        /// <param name="e">An EventArgs object that reperesnts the aurgment of the event.</param>
        static void Speaker_Disposed(object sender, EventArgs e)
        {
            // The key is computed again from the device info, so it must match the key used when
            // the Speaker was cached.
            Speaker speaker = (Speaker)sender;
            speaker.Disposed -= Speaker_Disposed;
            string key = GetKey(speaker.DeviceInfo);
            CreatedDevices.TryRemove(key, out speaker);
        }
        /// <summary>
        /// Disposes all created Speaker.
        /// </summary>
        public static void DisposeDevices()
        {
            // Each Dispose removes its own entry through Speaker_Disposed. ConcurrentDictionary
            // allows this while it is being enumerated.
            foreach (var device in CreatedDevices)
            {
                device.Value.Dispose();
            }

            // Empties whatever is left, such as entries added during the loop.
            CreatedDevices.Clear();
        }

        /// <summary>
        /// Changes the format of the speaker. 
        /// If it successful, Ozeki audio captuing device needs to be changed with VoIP wave in device.
        /// </summary>
        /// <param name="waveFormat">VoIP wave format.</param>
        /// <returns>If change successful, returns true. Otherwise, false.</returns>
        public bool ChangeFormat(WaveFormat waveFormat)
        {
            if (waveFormat == null)
                throw new NullReferenceException("AudioWaveFormat cannot be null.");

            lock (_sync)
            {
                bool result = _waveOut.ChangeFormat(waveFormat);

                if (result)
                {
                    // After a change the packetization time is fixed at 20 ms, unlike the
                    // constructor, which keeps the caller's value.
                    var format = WaveFormatEx.AsVoIPMediaFormat(waveFormat, 20);
                    SetReceiveFormats(new[] { format });
                    MediaFormat = format;
                }

                return result;
            }
        }
    }
}
