/*
 * Describes one codec for data-contract serialization and for binding: payload number, name,
 * sample rate, media type and an enabled flag. Only Enabled can be set from outside, and setting
 * it raises PropertyChanged. Equality and hashing use the name, sample rate, payload number and
 * media type. They leave out Enabled and CodecType, so toggling a codec never changes its identity
 * in hashed collections.
 */
using System.Runtime.Serialization;

using System.ComponentModel;

using Ozeki.Common;

namespace Ozeki.Media
{
    [DataContract(Name = "CodecInfo", Namespace = "Ozeki.Media")]
    public class CodecInfo : System.EventArgs, INotifyPropertyChanged, System.IEquatable<CodecInfo>
    {
        private bool enabled;

        [DataMember]
        public int PayloadType { get; private set; }

        [DataMember]
        public CodecPayloadType CodecType { get; private set; }

        [DataMember]
        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        [DataMember]
        public string CodecName { get; private set; }

        [DataMember]
        public int SampleRate { get; private set; }

        [DataMember]
        public CodecMediaType MediaType { get; private set; }

        public CodecInfo(int payloadType, string name, int sampleRate, bool enabled, CodecMediaType type)
        {
            CodecName = name;
            PayloadType = payloadType;
            // Derived from the name and rate, so names that FromCodecName doesn't know give
            // Dynamic.
            CodecType = CodecPayloadTypeEx.FromCodecName(name, sampleRate);
            SampleRate = sampleRate;
            // Assigned through the setter, which raises PropertyChanged, although no handler can
            // be attached during construction.
            Enabled = enabled;
            MediaType = type;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            var info = obj as CodecInfo;
            if (info == null)
                return false;
            return Equals(info);
        }

        public override int GetHashCode()
        {
            // Sums the hashes of the same four fields that Equals compares, so equal objects
            // always hash alike; a null CodecName throws here.
            return CodecName.GetHashCode()
                   + PayloadType.GetHashCode()
                   + SampleRate.GetHashCode()
                   + MediaType.GetHashCode();
        }

        public override string ToString()
        {
            // Audio codecs print as name and rate, for example "PCMU/8000"; any other media type
            // prints the name only.
            if (MediaType == CodecMediaType.Audio)
                return string.Format("{0}/{1}", CodecName, SampleRate);
            else
                return CodecName;
        }

        public bool Equals(CodecInfo other)
        {
            // Expects a non-null argument; the object overload filters out null before calling
            // here.
            if (other.CodecName != CodecName)
                return false;
            if (other.SampleRate != SampleRate)
                return false;
            if (other.PayloadType != PayloadType)
                return false;
            if (other.MediaType != MediaType)
                return false;
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler, even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
