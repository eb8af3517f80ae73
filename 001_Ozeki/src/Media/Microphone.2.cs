/*
 * Captures audio from a sound input device and pushes it downstream as timestamped AudioData
 * packets. Each instance wraps an IWaveIn obtained through the dependency resolver and relays its
 * data, level and stop events. Captured buffers are forwarded only after Start has created a
 * TimeMapper. The static factory methods keep one instance per device product name in
 * CreatedDevices, and an instance removes itself through its Disposed event. A device-watcher
 * subscription disposes the microphone and raises OnUnplugged when its endpoint goes away.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ozeki.Common;
using Ozeki;

namespace Ozeki.Media
{
    /// <summary>
    /// Use this component to acquire samples from the default microphone of the computer.
    /// </summary>
    [Ozeki.Common.DoNotObfuscateType]
    public class Microphone : AudioSender, IMicrophone
    {
        private readonly IWaveIn _waveIn;
        /// <summary>
        /// Null until the first Start and replaced on every Start, so timestamps begin again each
        /// time capture starts.
        /// </summary>
        private TimeMapper timeMapper;

        public event EventHandler<VoIPEventArgs<float>> LevelChanged;
        public event EventHandler<EventArgs> OnUnplugged;
        public string DeviceGUID { get; internal set; }
        /// <summary>
        /// Internal hook that lets the static cache drop an instance once it has been disposed.
        /// </summary>
        internal event EventHandler<EventArgs> Disposed;

        public AudioFormat MediaFormat { get; private set; }
        public AudioDeviceInfo DeviceInfo { get { return _waveIn.DeviceInfo; } }
        public bool Initialized { get { return _waveIn.Initialized; } }
        public CaptureState State { get { return _waveIn.State; } }

        /// <summary>
        /// The string is the device's name, from the DeviceInfo. It'wasn't possible to use the GUID, 
        /// because the GUID is the same on the different devices by the WaveForm API.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Microphone> CreatedDevices = new ConcurrentDictionary<string, Microphone>();

        protected Microphone(AudioDeviceInfo deviceInfo,WaveFormat format)
        {
            DeviceGUID = deviceInfo.GUID;
            IWaveInFactorySelector selector = CommonDependencyResolver.Resolve<IWaveInFactorySelector>();
            _waveIn = selector.CreateDevice(deviceInfo, format);

            // The format is taken from what the device actually opened rather than from the
            // requested format, with 20 ms packets.
            MediaFormat = _waveIn.WaveFormat.AsVoIPMediaFormat(20);

            _waveIn.LevelChanged += WaveIn_LevelChanged;
            _waveIn.Stopped += WaveIn_Stopped;
            _waveIn.DataAvailable += WaveIn_DataAvailable;

            // The watcher is a shared instance, so this subscription is removed in Dispose;
            // otherwise the watcher would keep referencing the microphone.
            PnPDeviceWatcher.Instance.OnMicrophoneChanged += PnPDeviceWatcher_OnMicrophoneDisconnected;
        }

        void PnPDeviceWatcher_OnMicrophoneDisconnected(object sender, OzPnPArgs e)
        {
            // Arrival notifications are ignored, and every other watcher state is checked against
            // this device's GUID.
            if (e.State == OzPnPDeviceWatcherState.DeviceArrived)
                return;

            // The ID string mostly contains {0.0.1.0} prefix and suffix section{2eef81be-33fa-4800-9670-1cd474972c3f}.
            // MMDevice API functions like IMMDeviceEnumerator::GetDevice return only the GUID, without the prefix and suffix!!! 
            // The @wo or @wi or any prefix or suffix will be removed.
            // https://docs.microsoft.com/en-us/windows/win32/coreaudio/endpoint-id-string
            if (e.ID.Substring(e.ID.Length - 37, 36) == DeviceGUID)
            {
                // The device is disposed before OnUnplugged is raised, so handlers see it already
                // removed from the cache.
                Dispose(true);
                CallOnDisconnected();
            }
        }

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

            // Raising Disposed last triggers Microphone_Disposed, which removes the instance from
            // CreatedDevices.
            EventHandler<EventArgs> handler = Disposed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets and sets the microphone volume level. Only for backward compatibility
        /// </summary>
        public float Volume
        {
            get { return _waveIn.Volume; }
            set { _waveIn.Volume = value; }
        }

        public float Level
        {
            get { return _waveIn.Level; }
        }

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
        /// This method invokes the WaveIn devices's Start method.
        /// </summary>
        public void Start()
        {
            // A fresh mapper is created before the device starts, so the first buffer already has
            // a clock to stamp it.
            timeMapper = new TimeMapper(1000, 0u);
            _waveIn.Start();
        }

        /// <summary>
        /// This method invokes the WaveIn devices's Stop method.
        /// </summary>
        public void Stop()
        {
            _waveIn.Stop();
        }

        /// <summary>
        /// This event is raised when the microphone's stop is called.
        /// </summary>
        public event EventHandler Stopped;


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
            EventHandler<EventArgs> handler = OnUnplugged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void WaveIn_DataAvailable(object sender, WaveInDataEventArgs e)
        {
            byte[] data = e.Buffer;

            // 8-bit buffers pass through ConvertSignedUnsigned before sending. Buffers that arrive
            // before Start are dropped by the null check that follows.
            if (MediaFormat.BitRate == 8)
                data = Converters.ConvertSignedUnsigned(data);

            if (timeMapper == null)
                return;

            // Each buffer advances the clock by one packetization time, which is 20 ms for formats
            // built by this class, whatever the buffer's actual length.
            timeMapper.IncrementExternalTime(MediaFormat.PacketizationTime);
            SendMediaData(new AudioData(MediaFormat, data, timeMapper.SystemTime));
        }

        private void OnMicrophoneLevelChanged(float level)
        {
            EventHandler<VoIPEventArgs<float>> handler = LevelChanged;
            // The device level is scaled by 100, so 0.25 is reported as 25.
            if (handler != null) handler(this, new VoIPEventArgs<float>(level * 100));
        }

        /// <summary>
        /// This event is raised when the WaveIn device is stopped.
        /// </summary>
        private void OnStopped()
        {
            EventHandler handler = Stopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public static List<AudioDeviceInfo> GetDevices()
        {
            return CommonDependencyResolver.Resolve<IWaveInFactorySelector>().GetDevices();
        }

        public static Microphone GetDevice(AudioDeviceInfo info)
        {
            if (info == null)
                throw new NullReferenceException("Info parameter cannot be null.");

            // An explicitly chosen device opens with a default WaveFormat, while GetDefaultDevice
            // asks the device for its optimal format.
            return GetSpecificDevice(info, new WaveFormat());
        }

        public static Microphone GetDefaultDevice()
        {
            var deviceFromOperatingSystem = CommonDependencyResolver.Resolve<IWaveInFactorySelector>().GetDefaultDeviceInfo();
            if (deviceFromOperatingSystem != null)
            {
                var format = deviceFromOperatingSystem.GetOptimalWaveFormat();
                return GetSpecificDevice(deviceFromOperatingSystem, format);
            }

            // Returns null when the system reports no default capture device.
            return null;
        }

        private static Microphone GetSpecificDevice(AudioDeviceInfo info, WaveFormat format)
        {
            // When an instance is already cached under this product name, it is returned as is and
            // the requested format is not applied.
            string key = info.ProductName;

            if (key != null)
            {
                if (CreatedDevices.ContainsKey(key))
                {
                    Microphone device;
                    CreatedDevices.TryGetValue(key, out device);
                    return device;
                }
            }

            var microphone = new Microphone(info, format);
            microphone.Disposed += Microphone_Disposed;
            CreatedDevices.TryAdd(key, microphone);
            return microphone;
        }

        public static int GetDevicesCount()
        {
            return GetDevices().Count;
        }

        public static void DisposeDevices()
        {
            foreach (var pair in CreatedDevices)
            {
                // Each Dispose raises Disposed, which removes its entry during enumeration;
                // ConcurrentDictionary allows this, and Clear then empties whatever remains.
                pair.Value.Dispose();
            }
            CreatedDevices.Clear();
        }

        static void Microphone_Disposed(object sender, EventArgs e)
        {
            var microphone = (Microphone)sender;
            microphone.Disposed -= Microphone_Disposed;
            // The key is rebuilt from the same ProductName that was used when the instance was
            // added.
            string key = microphone.DeviceInfo.ProductName;
            CreatedDevices.TryRemove(key, out microphone);
        }

        public bool ChangeFormat(WaveFormat waveFormat)
        {
            if (waveFormat == null)
                throw new NullReferenceException("AudioWaveFormat cannot be null.");

            var state = _waveIn.ChangeFormat(waveFormat);
            if (state)
            {
                // MediaFormat changes only when the device accepts the new format, so a failed
                // call keeps the old format.
                MediaFormat = waveFormat.AsVoIPMediaFormat(20);
            }
            return state;
        }

        public override AudioFormat GetAudioFormat()
        {
            return MediaFormat;
        }
    }
}
