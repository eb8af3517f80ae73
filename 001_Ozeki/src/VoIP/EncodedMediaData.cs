using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class EncodedMediaData : EventArgs
    {
        public CodecDescription CodecDescription { get; private set; }
        public byte[] MediaData { get; private set; }

        public EncodedMediaData(CodecDescription description, byte[] mediaData)
        {
            CodecDescription = description;
            MediaData = mediaData;
        }

        public override bool Equals(object obj)
        {
            // if obj is NULL or Compared instance is NULL, return FALSE
            if (obj == null || this == null)
            {
                // this is never null inside an instance method, so only obj decides this check.
                return false;
            }

            // if instances are the same, return TRUE
            if (object.ReferenceEquals(obj, this))
            {
                return true;
            }

            // if types are not the same, return FALSE
            if (!(obj is EncodedMediaData))
            {
                return false;
            }

            // compare two instances
            EncodedMediaData e = (EncodedMediaData)obj;

            // compare individual descriptors
            if (!e.CodecDescription.Equals(this.CodecDescription))
            {
                return false;
            }

            // byte[].Equals compares references, so two arrays with equal contents but separate
            // instances are unequal here.
            if (!this.MediaData.Equals(e.MediaData))
            {
                return false;
            }

            // all checks return TRUE, so return TRUE
            return true;
        }

        /// <summary>
        /// Uses the array's reference hash, matching the reference comparison in Equals. Throws if
        /// either property is null.
        /// </summary>
        public override int GetHashCode()
        {
            return CodecDescription.GetHashCode() + MediaData.GetHashCode();
        }
    }
}
