// Stand-in for the Android API: Android.Media.AudioManager. It keeps the phone's stream volumes and
// the microphone's mute; they belong to the device, so every manager shares them.
using System;
using System.Collections.Generic;

namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// The highest volume index of each stream and the index it starts at, as on a phone.
        /// </summary>
        static readonly Dictionary<Stream, int> MaxVolumes = new Dictionary<Stream, int> { { Stream.VoiceCall, 5 } };
        static readonly Dictionary<Stream, int> _volumes = new Dictionary<Stream, int> { { Stream.VoiceCall, 4 } };
        static volatile bool _microphoneMute;

        internal AudioManager()
        {
        }

        /// <summary>
        /// While muted, every recording hears silence.
        /// </summary>
        public bool MicrophoneMute
        {
            get { return _microphoneMute; }
            set { _microphoneMute = value; }
        }

        public int GetStreamVolume(Stream streamType)
        {
            lock (_volumes)
                return _volumes[streamType];
        }

        public int GetStreamMaxVolume(Stream streamType)
        {
            return MaxVolumes[streamType];
        }

        /// <summary>
        /// An index out of 0..max is brought into it. The phone shows no volume panel, so the flags
        /// change nothing.
        /// </summary>
        public void SetStreamVolume(Stream streamType, int index, int flags)
        {
            lock (_volumes)
                _volumes[streamType] = Math.Clamp(index, 0, MaxVolumes[streamType]);
        }
    }
}
