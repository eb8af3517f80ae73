using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Microphone: an Audio input device that is able to capture Ozeki audio format.
    /// </summary>
    [Ozeki.Common.DoNotObfuscateType]
    public class Microphone : AudioSender, IMicrophone
    {
        /// <summary>
        ///Occurs when the level of the recorded (from the microphone) audio has changed.
        /// </summary>
        public event EventHandler<VoIPEventArgs<float>> LevelChanged;

        /// <summary>
        /// Occurs when the microphone unplugged.
        /// </summary>
        public event EventHandler<EventArgs> OnUnplugged;

        readonly IWaveIn _waveIn;
        /// <summary>
        /// One Microphone per ProductName, shared by every caller.
        /// </summary>
        static readonly ConcurrentDictionary<string, Microphone> CreatedDevices;
        /// <summary>
        /// Null until Start, and replaced on every Start.
        /// </summary>
        TimeMapper timeMapper;

        /// <summary>
        /// The id of the microphone device.
        /// </summary>
        public string DeviceGUID { get; internal set; }

        internal event EventHandler<EventArgs> Disposed;

        /// <summary>
        /// The audio format which is used by the microphone.
        /// </summary>
        public AudioFormat MediaFormat { get; private set; }

        /// <summary>
        /// The device informations of the microphone.
        /// </summary>
        public AudioDeviceInfo DeviceInfo
        {
            get
            {
                return _waveIn.DeviceInfo;
            }
        }


        /// <summary>
        /// Indicates whether the device is usable or not. 
        /// If it is true, then the device is usable, otherwise the device will not capture any sound. 
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _waveIn.Initialized;
            }
        }
        /// <summary>
        /// Returns the capture state of the device. Capture state can be Capture or Stopped.
        /// </summary>
        public CaptureState State
        {
            get
            {
                return _waveIn.State;
            }
        }

        static Microphone()
        {
            CreatedDevices = new ConcurrentDictionary<string, Microphone>();
        }

        /// <summary>
        /// MediaFormat comes from the device's actual wave format with 20 ms packets.
        /// </summary>
        protected Microphone(AudioDeviceInfo deviceInfo, WaveFormat format)
        {
            DeviceGUID = deviceInfo.GUID;
            var resolver = CommonDependencyResolver.Resolve<IWaveInFactorySelector>();
            _waveIn = resolver.CreateDevice(deviceInfo, format);
            MediaFormat = WaveFormatEx.AsVoIPMediaFormat(_waveIn.WaveFormat, 20);

            _waveIn.LevelChanged += WaveIn_LevelChanged;
            _waveIn.Stopped += WaveIn_Stopped;
            _waveIn.DataAvailable += WaveIn_DataAvailable;
            // The watcher is a process-wide instance and holds this handler until Dispose removes
            // it.
            PnPDeviceWatcher.Instance.OnMicrophoneChanged += PnPDeviceWatcher_OnMicrophoneDisconnected;
        }

        /// <summary>
        /// Only disconnect notifications matter. Connect events are ignored.
        /// </summary>
        void PnPDeviceWatcher_OnMicrophoneDisconnected(object sender, OzPnPArgs e)
        {
            if (e.State == OzPnPDeviceWatcherState.DEVICE_CONNECTED)
                return;
            // Compares the 36 characters that end one character before the end of the ID. For an
            // ID of length 100 that is characters 63 to 98. An ID shorter than 37 characters makes
            // Substring throw.
            if (e.ID.Substring(e.ID.Length - 37, 36) == DeviceGUID)
            {
                // Disposes first, so OnUnplugged handlers see a microphone that has already been
                // released and removed from the cache.
                Dispose(true);
                CallOnDisconnected();
            }
        }

        /// <summary>
        /// The device is stopped and its events unhooked before it is disposed. Disposed is raised
        /// last so the cache entry goes only after cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_waveIn != null)
            {
                _waveIn.Stop();
                _waveIn.Stopped -= WaveIn_Stopped;
                _waveIn.DataAvailable -= WaveIn_DataAvailable;
                _waveIn.LevelChanged -= WaveIn_LevelChanged;

                _waveIn.Dispose();
            }
            PnPDeviceWatcher.Instance.OnMicrophoneChanged -= PnPDeviceWatcher_OnMicrophoneDisconnected;
            base.Dispose(disposing);

            var handler = Disposed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the Microphone with the specified parameters.
        /// </summary>
        /// <param name="info">The device information of the specified microphone device.</param>
        /// <returns>Returns a Microphone with the GetSpecificDevice(info, new WaveFormat()) parameter.</returns>
        public static Microphone GetDevice(AudioDeviceInfo info)
        {
            if (info == null)
                throw new NullReferenceException("Info parameter cannot be null.");
            return GetSpecificDevice(info, new WaveFormat());
        }

        /// <summary>
        /// Returns the default microphone device.
        /// </summary>
        /// <returns>Returns the default microphone device.</returns>
        public static Microphone GetDefaultDevice()
        {
            var resolver = CommonDependencyResolver.Resolve<IWaveInFactorySelector>();
            var info = resolver.GetDefaultDeviceInfo();
            if (info != null)
            {
                // The default device opens in its own optimal format, not a default WaveFormat.
                var format = info.GetOptimalWaveFormat();
                return GetSpecificDevice(info, format);
            }

            return null;
        }

        /// <summary>
        /// The format only applies when no Microphone is cached for this product name.
        /// </summary>
        static Microphone GetSpecificDevice(AudioDeviceInfo info, WaveFormat format)
        {
            var key = info.ProductName;

            if (key != null && CreatedDevices.ContainsKey(key))
            {
                Microphone mic;
                CreatedDevices.TryGetValue(key, out mic);
                return mic;
            }
            else
            {
                var device = new Microphone(info, format);
                device.Disposed += Microphone_Disposed;
                CreatedDevices.TryAdd(key, device);
                return device;
            }
        }

        /// <summary>
        /// Returns a list containing the available microphone infos.
        /// </summary>
        /// <returns>Returns a List of AudioDeviceInfos.</returns>
        public static List<AudioDeviceInfo> GetDevices()
        {
            var resolver = CommonDependencyResolver.Resolve<IWaveInFactorySelector>();
            return resolver.GetDevices();
        }

        /// <summary>
        /// Returns the number of available microphone devices.
        /// </summary>
        public static int GetDevicesCount()

        {
            return GetDevices().Count;
        }

        /// <summary>
        /// Occurs when Microphone stopped.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Disposes all created Microphone.
        /// </summary>
        public static void DisposeDevices()
        {
            // Each Dispose removes its own entry through Microphone_Disposed while the loop runs.
            // Clear then empties the rest.
            foreach (var device in CreatedDevices)
            {
                device.Value.Dispose();
            }

            CreatedDevices.Clear();
        }

        /// <summary>
        /// Occurs when a Microphone is disposed.
        /// </summary>
        /// <param name="sender">Microphone.</param>
        /// <param name="e">An EventArgs object that reperesnts the aurgment of the event.</param>
        static void Microphone_Disposed(object sender, EventArgs e)
        {
            Microphone device = (Microphone)sender;
            device.Disposed -= Microphone_Disposed;
            string key = device.DeviceInfo.ProductName;
            CreatedDevices.TryRemove(key, out device);
        }

        /// <summary>
        /// Gets or Sets the microphone volume between 0.0f (0%) and 1.0f (100%)
        /// </summary>
        public float Volume
        {
            get
            {
                return _waveIn.Volume;
            }
            set
            {
                _waveIn.Volume = value;
            }
        }

        /// <summary>
        /// Returns the current level of the microphone device between 0.0f (0%) and 1.0f (100%).
        /// </summary>
        public float Level
        {
            get
            {
                return _waveIn.Level;
            }
        }

        /// <summary>
        /// Gets or Sets whether device is muted or not.
        /// </summary>
        public bool Muted
        {
            get
            {
                return _waveIn.Muted;
            }
            set
            {
                _waveIn.Muted = value;
            }
        }

        /// <summary>
        /// Starts capturing with the device.
        /// </summary>
        public void Start()
        {
            // A new mapper on each Start restarts the timestamps sent with captured audio.
            timeMapper = new TimeMapper(1000, 0);
            _waveIn.Start();
        }

        /// <summary>
        /// Stops capturing with the device.
        /// </summary>
        public void Stop()
        {
            _waveIn.Stop();
        }

        private void WaveIn_Stopped(object sender, EventArgs e)
        {
            OnStopped();
        }

        private void WaveIn_LevelChanged(object sender, GenericEventArgs<float> e)
        {
            OnMicrophoneLevelChanged(e.Item);
        }

        private void CallOnDisconnected()
        {
            var handler = OnUnplugged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The same packet bytes are sent on. 8-bit samples are converted between signed and
        /// unsigned first.
        /// </summary>
        private void WaveIn_DataAvailable(object sender, WaveInDataEventArgs e)
        {
            var data = e.Buffer;

            if (MediaFormat.BitRate == 8)
                data = Converters.ConvertSignedUnsigned(data);

            // Buffers that arrive before the first Start are dropped.
            if (timeMapper == null)
                return;

            // Every buffer advances the timestamp by one packetization interval, for example 20
            // ms, whatever its byte length.
            timeMapper.IncrementExternalTime(MediaFormat.PacketizationTime);

            var audioData = new AudioData(MediaFormat, data, timeMapper.SystemTime);
            SendMediaData(audioData);
        }

        private void OnMicrophoneLevelChanged(float level)
        {
            var handler = LevelChanged;
            // Level is reported as a percentage: 0.4 becomes 40.
            if (handler != null)
                handler(this, new VoIPEventArgs<float>(level * 100));
        }

        private void OnStopped()
        {
            var handler = Stopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes the format of the microphone. 
        /// If it successful, Ozeki audio captuing device needs to be changed with VoIP wave in device.
        /// </summary>
        /// <param name="waveFormat">VoIP wave format.</param>
        /// <returns>If change successful, returns true. Otherwise, false.</returns>
        public bool ChangeFormat(WaveFormat waveFormat)
        {
            if (waveFormat == null)
                throw new NullReferenceException("AudioWaveFormat cannot be null.");

            bool result = _waveIn.ChangeFormat(waveFormat);

            if (result)
            {
                // After a change the packetization time is fixed at 20 ms.
                MediaFormat = WaveFormatEx.AsVoIPMediaFormat(waveFormat, 20);
            }

            return result;
        }

        /// <summary>
        /// Reflects the latest successful ChangeFormat.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            return MediaFormat;
        }
    }
}
