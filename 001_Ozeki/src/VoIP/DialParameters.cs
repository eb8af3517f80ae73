/*
 * Describes what to dial: the target, an optional SRTP mode and the media the call should carry.
 * CallType and MediaTypes are two views of the same choice, and setting either one rewrites the
 * other so they stay consistent. Only a change to DialInfo raises PropertyChanged.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class DialParameters : INotifyPropertyChanged
    {
        private CallType _callType;
        private List<MediaType> _mediaTypes;
        private DialInfo _dialInfo;

        /// <summary>
        /// This chains to the DialInfo constructor, so CallType starts as Audio and MediaTypes as
        /// [Voice].
        /// </summary>
        public DialParameters(string dial) : this(new DialInfo(dial))
        {
            this.DialInfo = new DialInfo(dial);
        }

        public DialParameters(DialInfo dialInfo)
        {
            this.DialInfo = dialInfo;
            this.CallType = CallType.Audio;
        }

        /// <summary>
        /// The clone shares the same DialInfo instance. MediaTypes is copied into a new list
        /// through its setter, which recomputes CallType, and SRTPMode is copied by value.
        /// </summary>
        public DialParameters Clone()
        {
            return new DialParameters(DialInfo) { SRTPMode = SRTPMode, MediaTypes = MediaTypes };
        }

        public DialInfo DialInfo
        {
            get { return _dialInfo; }
            private set
            {
                _dialInfo = value;
                OnPropertyChanged("DialInfo");
            }
        }

        public SRTPMode? SRTPMode { get; set; }

        public IEnumerable<MediaType> MediaTypes 
        { 
            get { return _mediaTypes; }
            // ToList throws on null. Example: [Video] stores a new list and sets CallType to
            // Video.
            set 
            {
                _mediaTypes = value.ToList();
                UpdateCallType();
            }
        }

        public CallType CallType
        {
            get { return _callType; }
            // Setting this makes a round trip: the value selects media types, and their setter
            // recomputes the call type. Example: Video gives [Video] and stays Video, while an
            // undefined value gives an empty list, so CallType ends up as Audio.
            set
            {
                _callType = value;
                UpdateMediaTypes();
            }
        }


        /// <summary>
        /// This writes the field rather than the property, which stops the two setters from calling
        /// each other without end.
        /// </summary>
        private void UpdateCallType()
        {
            if (_mediaTypes.Contains(MediaType.Voice) && _mediaTypes.Contains(MediaType.Video))
            {
                _callType = CallType.AudioVideo;
            }
            else if (_mediaTypes.Contains(MediaType.Video))
            {
                _callType = CallType.Video;
            }
            else
            {
                _callType = CallType.Audio;
            }
        }

        private void UpdateMediaTypes()
        {
            List<MediaType> types = new List<MediaType>();
            switch (_callType)
            {
                case CallType.Audio:
                    types.Add(MediaType.Voice);
                    break;
                case CallType.Video:
                    types.Add(MediaType.Video);
                    break;
                case CallType.AudioVideo:
                    types.Add(MediaType.Voice);
                    types.Add(MediaType.Video);
                    break;
                default:
                    break;
            }
            MediaTypes = types;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
