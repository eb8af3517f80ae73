using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A picture size that a video device streams, with its highest frame rate.
    /// </summary>
    [DataContract(Name = "OzBaseVideoCapability", Namespace = "Ozeki")]
    public class OzBaseVideoCapability
    {
        [DataMember]
        public OzResolution Resolution { get; set; }

        [DataMember]
        public int MaxFrameRate { get; set; }

        public override string ToString()
        {
            return Resolution + " " + MaxFrameRate + " fps";
        }
    }
}
